/*
 * Discovers web extensions through MEF and dispatches named events to them by category. Callers
 * add part catalogs with AddToCatalog, then call LoadCatalog to build the container and fill the
 * extensions import. Only after that can extensions be queried or events fired.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Text;
using System.Web.Configuration;


namespace Nornenia.Common.Extensions
{
    public class NorneniaWebExtensionManager
    {
        AggregateCatalog catalog;
        CompositionContainer container;

        /// <summary>
        /// This field stays unset until LoadCatalog composes this instance, so LoadCatalog must run
        /// before any lookup.
        /// </summary>
        [ImportMany]
        protected IEnumerable<Lazy<INorneniaWebExtension, INorneniaWebExtensionMetadata>> extensions;

        public NorneniaWebExtensionManager()
        {
            catalog = new AggregateCatalog();
        }

        public void AddToCatalog(ComposablePartCatalog catalog) => this.catalog.Catalogs.Add(catalog);

        public void LoadCatalog()
        {
            // Create the CompositionContainer with the parts in the catalog.
            container = new CompositionContainer(catalog);

            // Fill the imports of this object.
            try
            {
                // Satisfies the ImportMany field on this instance from every part in the aggregate
                // catalog.
                this.container.ComposeParts(this);
            }
            catch (CompositionException)
            {
                throw;
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {

                // Type-load failures are flattened into one text. Each loader exception
                // contributes its message, followed by the fusion log when a FileNotFoundException
                // carries one, and a blank line separates the entries.
                StringBuilder sb = new StringBuilder();

                foreach (Exception exSub in ex.LoaderExceptions)
                {

                    sb.AppendLine(exSub.Message);

                    if (exSub is System.IO.FileNotFoundException exFileNotFound)
                    {
                        if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
                        {
                            sb.AppendLine(CM.LD.M(12653));
                            sb.AppendLine(exFileNotFound.FusionLog);
                        }
                    }

                    sb.AppendLine();

                }

                string errorMessage = sb.ToString();

                throw new Exception(errorMessage);

            }

        }

        /// <summary>
        /// This is a lazy iterator that matches EventCategory metadata case-insensitively. Reading
        /// Value creates an extension only when its category matches, and Lazy reuses that instance
        /// on later calls.
        /// </summary>
        public IEnumerable<INorneniaWebExtension> GetExtensionsByEventCategory(string eventCategory)
        {
            foreach (var extensionLazy in extensions)
            {

                if (extensionLazy.Metadata.EventCategory.Equals(eventCategory, StringComparison.InvariantCultureIgnoreCase))
                {
                    yield return extensionLazy.Value;
                }

            }

        }


        /// <summary>
        /// Calls WebEvent on each matching extension in turn. An exception thrown by one extension
        /// stops the loop, so later extensions are not called.
        /// </summary>
        public void FireWebEvent(string eventCategory, string eventName, EventArgs eventArgs)
        {
            foreach (var embeddedExtension in this.GetExtensionsByEventCategory(eventCategory))
            {
                bool ret = embeddedExtension.WebEvent(eventName, eventArgs);

            }
        }

    }

}
