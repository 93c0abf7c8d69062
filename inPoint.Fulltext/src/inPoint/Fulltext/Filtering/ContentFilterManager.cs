using System;
using System.Collections.Generic;
using System.Linq;
using inPoint.Fulltext.Config;
using log4net;
using Nornenia.Filtering;
using Nornenia.Filtering.Config;
using Nornenia.Unify.Common;

namespace inPoint.Fulltext.Filtering
{
	/// <summary>
	/// Class to handle the <see cref="Filter"/>s.
	/// </summary>
	public class ContentFilterManager : IContentFilter
	{
		private static readonly ILog log = LogManager.GetLogger("inPoint.Fulltext.Filtering.ContentFilterManager");

		/// <summary>
		/// Returned when no filter is configured: everything is included, and only a null or empty
		/// name counts as known.
		/// </summary>
		class ContentFilterManagerNone : IContentFilter
		{
			public Filter GetFilterOrDefault(string name)
			{
				return null;
			}

			public bool IncludeContent(string name, Nornenia.Archive.IContent cont)
			{
				return true;
			}

			public bool HasFilterOrDefault(string name)
			{
				//none is none
				if (string.IsNullOrEmpty(name))
					return true;
				return false;
			}
		}

		private Dictionary<string, Filter> contentFilter;

		public ContentFilterManager() { }

		/// <summary>
		/// Creates a configured ContentFilter for Maschines / Jobs
		/// </summary>
		/// <param name="config">The current configuration with the filter definition.</param>
		/// <returns></returns>
		public static IContentFilter CreateIfConfigured(IEnumerable<NamedContentFilter> config)
		{
			var result = new ContentFilterManager();

			result.contentFilter = new Dictionary<string, Filter>();

			if (config != null)
			{
				foreach (var confCntFlt in config)
				{
					var filterElements = new List<FilterElement>();
					// Elements are sorted by Order here, so Filter receives them in that priority
					// order.
					var cfElements = from cfe in confCntFlt.ContentFilter orderby cfe.Order select cfe;
					log.Info("ContentFilter: filter adding: " + confCntFlt.Name);
					foreach (var cfe in cfElements)
					{
						var filterElement = new FilterElement();
						filterElement.Include = cfe.Include;
						filterElement.FilterConditions = new List<FilterCondition>();
						filterElement.Order = cfe.Order;

						log.Info("ContentFilter: filter adding: " + confCntFlt.Name + ": " + (filterElement.Include ? "include" : "exclude") + " - begin");
						foreach (var cfCnd in cfe.FilterConditions)
						{
							var cond = new FilterCondition(cfCnd.Name, cfCnd.Not, cfCnd.Operator, cfCnd.ValueType, cfCnd.Value);
							filterElement.FilterConditions.Add(cond);
							log.Info($"ContentFilter: filter adding: {confCntFlt.Name}:     {cfCnd.Name}{(cfCnd.Not ? " not " : "")} {cfCnd.Operator} '{cfCnd.Value.ToStringEx()}'");
						}
						log.Info("ContentFilter: filter adding: " + confCntFlt.Name + ": " + (filterElement.Include ? "include" : "exclude") + " - end");

						filterElements.Add(filterElement);
					}
					// A later config entry with the same name replaces the earlier one.
					result.contentFilter[confCntFlt.Name] = new Filter(filterElements);
				}
			}

			//Wenn es keine Filter gibt dann Filterung "deaktivieren"
			if (result.IsEmpty())
			{
				log.Info("ContentFilter: no filter set, always include");
				return new ContentFilterManagerNone();
			}

			log.Info($"ContentFilter: filter defined -> count: {result.contentFilter.Count}");
			return result;
		}

		/// <summary>
		/// Gets the <see cref="Filter"/> under the specified <paramref name="name"/>.
		/// </summary>
		/// <param name="name">The name of the <see cref="Filter"/>.</param>
		/// <returns>Returns the <see cref="Filter"/> if it was found, or null if no name is given.</returns>
		/// <exception cref="KeyNotFoundException">Returned if the filter with the notted name was not found.</exception>
		public Filter GetFilterOrDefault(string name)
		{
			// A null or empty name means no filtering; a name that cannot be found throws instead
			// of returning null.
			if (string.IsNullOrEmpty(name))
				return null;

			if (contentFilter == null)
				throw new KeyNotFoundException($"There is no content-filter with a name of '{name}' (no filter are defined)!");
			if (contentFilter.TryGetValue(name, out var filter) == false)
				throw new KeyNotFoundException($"There is no content-filter with a name of '{name}'!");

			return filter;
		}

		/// <summary>
		/// Check the content and check if the content is to include.
		/// </summary>
		/// <param name="name">Name of the content filter. Can be null/empty.</param>
		/// <param name="cont">Content from the database containing the meta data.</param>
		/// <returns>Returns if the content matched for filters. If it was true, all metadata must be
		/// considered as valid. If this value is false, to content must not be copied and the backup job will be aborted.
		/// </returns>
		public bool IncludeContent(string name, Nornenia.Archive.IContent cont)
		{
			var filter = GetFilterOrDefault(name);
			if (filter is null)
				return true;

			// Each property name is resolved lazily against the content's metadata.
			var matchFilter = filter.Match(conProp => cont.GetValue<object>(conProp));
			// When no element matches, the content is included by default.
			if (matchFilter != null)
			{
				if (matchFilter.Include == false)
				{
					if (log.IsDebugEnabled)
						log.Debug($"ContentFilter: filter {name} with number: {matchFilter.Order} matches => exclude");
					return false; //should not be backed up
				}

				if (log.IsDebugEnabled)
					log.Debug($"ContentFilter: filter {name} with number: {matchFilter.Order} matches => include");
			}

			return true;
		}

		/// <summary>
		/// Check if no content filter is defined.
		/// </summary>
		/// <returns>True if no filter are defined (so empty).</returns>
		/// <remarks>It's still possible that filter are defined but are disabled (or not applied).
		/// This method is a quick way to check if the <see cref="IContentFilter"/> is always to
		/// include or if the filtering mechnism must be executed for each document.</remarks>
		private bool IsEmpty()
		{
			if (contentFilter == null)
				return true;

			if (contentFilter.Count == 0)
				return true;

			return false;
		}

		/// <summary>
		/// Check if the name is empty or a filter with this name is available, if so return true.
		/// </summary>
		/// <param name="name">Name of the filter.</param>
		/// <returns>True if the name is empty or the filter is available, otherwise false.</returns>
		public bool HasFilterOrDefault(string name)
		{
			if (string.IsNullOrEmpty(name))
				return true;

			// contentFilter is always set by CreateIfConfigured; an instance built with the public
			// constructor would throw NullReferenceException here.
			return contentFilter.ContainsKey(name);
		}
	}
}
