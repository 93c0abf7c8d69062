/*
 * Gathers pagelets and page layouts through MEF: callers add part catalogs, then LoadCatalog
 * composes this object, filling the two lazily created import lists with their metadata. The
 * lookup methods then search those lists by the metadata Name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using log4net;

using Nornenia.Common.Pagelets;
using Nornenia.Common;

namespace workplace.view.frame.Pagelets
{
	public class PageletManager
	{
		private AggregateCatalog catalog;
		private CompositionContainer container;

		/// <summary>
		/// Both import lists stay null until LoadCatalog succeeds, so every lookup before that
		/// throws.
		/// </summary>
		[ImportMany]
		protected IEnumerable<Lazy<IPagelet, IPageletMetadata>> pagelets;

		[ImportMany]
		protected IEnumerable<Lazy<IPageLayout, IPageLayoutMetadata>> layouts;

		public PageletManager()
		{
			catalog = new AggregateCatalog();
		}

		public void AddToCatalog(ComposablePartCatalog catalog)
		{
			this.catalog.Catalogs.Add(catalog);
		}

		public void LoadCatalog()
		{
			container = new CompositionContainer(catalog);
			try
			{
				container.ComposeParts(this);
			}
			catch (CompositionException)
			{
				throw;
			}
			catch (ReflectionTypeLoadException exc)
			{
				// Type load failures are flattened into one message: each loader error, plus its
				// fusion log when a missing file recorded one, separated by blank lines.
				StringBuilder sb = new StringBuilder();
				foreach (Exception exSub in exc.LoaderExceptions)
				{
					sb.AppendLine(exSub.Message);
					if (exSub is FileNotFoundException)
					{
						FileNotFoundException exFileNotFound = exSub as FileNotFoundException;
						if (!string.IsNullOrEmpty(exFileNotFound.FusionLog))
						{
							sb.AppendLine("Fusion Log:");
							sb.AppendLine(exFileNotFound.FusionLog);
						}
					}
					sb.AppendLine();
				}
				throw new Exception(sb.ToString());
			}
		}

		/// <summary>
		/// Iterated lazily, yielding metadata only, so no pagelet instance is created.
		/// </summary>
		public IEnumerable<IPageletMetadata> GetPagelets()
		{
			foreach (var item in this.pagelets)
			{
				yield return item.Metadata;
			}
		}

		public IEnumerable<IPageLayoutMetadata> GetLayouts()
		{
			foreach (var item in this.layouts)
			{
				yield return item.Metadata;
			}
		}

		/// <summary>
		/// Returns the first entry whose Name matches exactly, creating its instance through Lazy
		/// on first access, or null when none matches.
		/// </summary>
		public IPagelet GetPageletByName(string name)
		{
			foreach (var item in this.pagelets)
			{
				if (item.Metadata.Name.Equals(name))
				{
					return item.Value;
				}
			}
			return null;
		}

		public String GetPageletUri(string name)
		{
			foreach (var item in this.pagelets)
			{
				if (item.Metadata.Name.Equals(name))
				{
					return item.Metadata.Uri;
				}
			}
			return null;
		}

		public IPageLayout GetLayoutByName(string name)
		{
			foreach (var item in this.layouts)
			{
				if (item.Metadata.Name.Equals(name))
				{
					return item.Value;
				}
			}
			return null;
		}

	}
}
