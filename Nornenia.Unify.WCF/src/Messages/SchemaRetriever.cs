using System;
using System.Linq;
using Nornenia.Unify.Common;
using Nornenia.Unify.WCF;
using log4net;

namespace Messages
{
    internal class SchemaRetriever : ISchemaRetriever
    {
        private readonly Nornenia.WCF.INorneniaWCFinternal norneniaWCF;
        private readonly IElementFormatManager elementFormatManager;
        private readonly ISchemaRetriever schemaRetriever;

        public SchemaRetriever(Nornenia.WCF.INorneniaWCFinternal ipamWCF, IElementFormatManager elementFormatManager,
            ISchemaRetriever alternativeSchemaRetriever = null)
        {
            if (ipamWCF == null)
                throw new ArgumentNullException("ipamWCF");

            if (elementFormatManager == null)
                throw new ArgumentNullException("elementFormatManager");

            this.norneniaWCF = ipamWCF;
            this.elementFormatManager = elementFormatManager;
            // With no alternative given, the mail and flat AU paths call back into this instance;
            // a supplied retriever replaces only those two branches.
            this.schemaRetriever = alternativeSchemaRetriever ?? this;
        }

        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger("SchemaRetriever");

        /// <summary>
        /// Given the hierarchy, and folder id, determines the schema to apply for the displayed and output
        /// fields. This also checks the mail site.
        /// </summary>
        /// <param name="details"></param>
        /// <param name="hierarchyId"></param>
        /// <param name="folderId"></param>
        /// <returns></returns>
        public SchemaMap GetSchema(SchemaDetails details, int hierarchyId, int folderId)
        {
            // If the hierarchy has a mail site, return the mail schema.
            if (norneniaWCF.SiteItems.FirstOrDefault(it => it.HierarchyId == hierarchyId && it.SiteType == HierarchySiteType.Mail) != null)
                return schemaRetriever.GetMailSchema(details);

            // If the hierarchy has an AU site - return the flat AU schema.
            if (norneniaWCF.SiteItems.FirstOrDefault(it => it.HierarchyId == hierarchyId && it.SiteType == HierarchySiteType.ArchiveUnit) != null)
                return schemaRetriever.GetFlatAUSchemaInternal(details, hierarchyId, norneniaWCF.CurrentNorneniaUser.TenantId);

            // Get the element format for the folder.
            ElementFormat format = elementFormatManager.GetElementFormatForFolderId(hierarchyId, folderId, norneniaWCF.CurrentNorneniaUser.TenantId);

            // A folder without its own format falls back to the complete default format rather
            // than returning an empty map.
            if (format == null)
                return GetDefaultSchema(details);

            return GetSchemaForFormat(details, format);
        }

        public SchemaMap GetMailSchema(SchemaDetails details)
        {
            if (details == SchemaDetails.Documents)
            {
                // The key is -1 because the mail layout is not built from a stored element format.
                SchemaMap schemaMap = new SchemaMap(-1)           // The key for mail voices is just "Not Used".
                    .Add(SchemaMap.EXTENSIONICON)               // The extension icon.
                    .Add(SchemaMap.ITEM_STATUS);                // and the item status.

                foreach (var field in MailFieldViewSettings.GetDefaultMailViewSettings().Where(x => x.Visible).OrderBy(q => q.Order))
                {
                    // Assigning by field after the icon and status columns keeps the visible
                    // fields in their configured order.
                    schemaMap[field.Field] = field.CommonName;
                }

                // Always finish with the item uri.
                var ignore = schemaMap.Add(SchemaMap.ITEMURI);
                return schemaMap;
            }
            throw new NotImplementedException(String.Format("GetSchema does not support SchemaDetails of type {0}.", details));
        }

        // For a type AX archive unit that has been through the "flat" strategy, it is the element format for the AU.
        /// <summary>
        /// Get the flat AU schema.
        /// </summary>
        /// <param name="details"></param>
        /// <param name="hierarchyId"></param>
        /// <param name="tenantId"></param>
        /// <returns></returns>
        public SchemaMap GetFlatAUSchemaInternal(SchemaDetails details, int hierarchyId, int tenantId)
        {
            // A hierarchy with an AU site but no AU format falls back to the default schema.
            var format = elementFormatManager.GetElementFormatForAU(hierarchyId, tenantId);
            if (format == null)
                return GetDefaultSchema(details);
            SchemaMap schemaMap = new SchemaMap(format.Id);

            if (details == SchemaDetails.Documents)
            {
                foreach (var field in
                    format.DocumentFieldViewSettings.Where(x => x.Visible).OrderBy(q => q.Order))
                {
                    // Fields lacking a column or display name are skipped, so the map never holds
                    // an empty key or heading.
                    if (!string.IsNullOrEmpty(field.ColumnName) && !string.IsNullOrEmpty(field.CommonName))
                        schemaMap[field.ColumnName] = field.CommonName;
                }
            }
            else
                throw new NotImplementedException(String.Format("GetSchema does not support SchemaDetails of type {0}, hierarchyId {1} tenantId {2}.", details, hierarchyId, tenantId));

            // Always finish with the item uri.
            var ignore = schemaMap.Add(SchemaMap.ITEMURI);

            return schemaMap;
        }

        /// <summary>
        /// Called if no element format is found for the schema to use.
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public SchemaMap GetDefaultSchema(SchemaDetails details)
        {
            // We should have a complete default element format with appropriate default visibility configured.
            ElementFormat format = ElementFormat.GetCompleteDefaultElementFormat();

            // The default format is the last fallback, and there is nothing further to return when
            // it is missing.
            if (format == null)
                throw new ArgumentException("Could not determine default element format.", "elementFormatManager.GetCompleteDefaultElementFormat()");

            return GetSchemaForFormat(details, format);

        }

        public SchemaMap GetSchemaForFormat(SchemaDetails details, ElementFormat format)
        {
            // A null format is routed to the default, so callers may pass the folder lookup result
            // straight through.
            if(format == null)
                return GetDefaultSchema(details);

            // Now convert the format into a map of dbField|commonName so the mapping can be applied to
            // each column.
            switch (details)
            {
                case SchemaDetails.Documents:
                    return GetDocumentSchemaForFormat(format);

                case SchemaDetails.Elements:
                    return GetElementSchemaForFormat(format);

                default:
                    throw new NotImplementedException(String.Format("GetSchema does not support SchemaDetails of type {0}.", details));
            }
        }

        private static Nornenia.Unify.WCF.SchemaMap GetDocumentSchemaForFormat(Nornenia.Unify.Common.ElementFormat format)
        {
            SchemaMap schemaMap = new SchemaMap(format.Id)
                .Add(SchemaMap.EXTENSIONICON)   // Always show the extension icon
                .Add(SchemaMap.ITEM_STATUS);    // Always show the item status.

            foreach (var field in 
                format.DocumentFieldViewSettings.Where(x => x.Visibility.HasAnyFlag()).OrderBy(q => q.Order))
            {
                switch (field.Field)
                {
                    // Status, Header and Size are stored under different column names, so they are
                    // mapped by hand; every other field keys by its own name.
                    case DocumentField.Status:
                        // When status is visible this overwrites the item status column added
                        // above, giving it the configured heading instead of adding a second
                        // column.
                        schemaMap["itemstatus"] = field.CommonName;
                        break;

                    case DocumentField.Header:
                        schemaMap["headerid"] = field.CommonName;
                        break;

                    case DocumentField.Size:
                        schemaMap["documentsize"] = field.CommonName;
                        break;

                    default:
                        schemaMap[field.Field] = field.CommonName;
                        break;
                }
            }

            // Always finish with the item uri.
            var ignore = schemaMap.Add(SchemaMap.ITEMURI);

            return schemaMap;
        }

        /// <summary>
        /// Folder listings carry no extension icon, so only item status is placed first.
        /// </summary>
        private static Nornenia.Unify.WCF.SchemaMap GetElementSchemaForFormat(Nornenia.Unify.Common.ElementFormat format)
        {
            // The first column is always item status.
            SchemaMap schemaMap = new SchemaMap(format.Id)
                .Add(SchemaMap.ITEM_STATUS);

            foreach (var field in
               format.ElementFieldViewSettings.Where(x => x.Visibility.HasAnyFlag()).OrderBy(q => q.Order))
            {
                switch (field.Field)
                {
                    case ElementField.Status:
                        schemaMap["itemstatus"] = field.CommonName;
                        break;

                    case ElementField.FolderSummary:
                        // The folder summary is shown in the document size column.
                        schemaMap["documentsize"] = field.CommonName;
                        break;

                    default:
                        schemaMap[field.Field] = field.CommonName;
                        break;
                }
            }

            // Always finish with the item uri.
            var ignore = schemaMap.Add(SchemaMap.ITEMURI);

            return schemaMap;
        }


        public ElementFieldViewSettings MapElementFieldByCommonName(string columnName, ElementFormat sourceFormat,
            ElementFormat destinationFormat)
        {
            
            var matchingSettings = sourceFormat?.ElementFieldViewSettings?
                .Where(t => string.Equals(t?.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)).ToArray();
            ElementFieldViewSettings sourceField;
            // Duplicate columns in the source are not an error; the first one in list order wins
            // and the clash is logged.
            if (matchingSettings != null && matchingSettings.Length > 1)
            {
                sourceField = matchingSettings.First();
                logger.Error("MapElementFieldByCommonName: more than 1 column for field column name: " +
                                  columnName.ToStringEx() + ", for sourceFormat: " + sourceFormat?.Id.ToStringEx()+ " -> " + matchingSettings.ToStringEx());
            }
            else
                sourceField = matchingSettings?.FirstOrDefault();

            if (sourceField == null)
                return null;

            ElementFieldViewSettings destinationField;
            // SingleOrDefault throws when the destination has two fields with the same display
            // name, in any casing.
            destinationField = destinationFormat?.ElementFieldViewSettings?
                .SingleOrDefault(p => string.Equals(p?.CommonName, sourceField.CommonName, StringComparison.OrdinalIgnoreCase));
            if(destinationField == null)
                return null;

            // Fields whose display names match but whose formats differ are treated as no match.
            if (sourceField.Format != destinationField.Format)
                return null;

            return destinationField;
        }

       
    }
}
