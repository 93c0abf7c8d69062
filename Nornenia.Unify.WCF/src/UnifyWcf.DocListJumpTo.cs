/*
 * Implements the document-list "jump to" lookup and the document-template create-or-get endpoint
 * on the partial UnifyWcf service. For a jump, the request's URI is resolved to a schema map, its
 * filters and sort entries become search parameters and options, a prefix match on one column is
 * added, and the backend returns the position of the first hit, offset by the count of visible
 * related-content links. BuildSearchParams, AddFilterParam and SanitizeValue turn client filter
 * operators into SearchParam entries. The schema retriever and element list result builder are
 * created lazily on first access and then reused through the instance fields behind their
 * properties.
 */
using inPoint.Common.DocTemplates;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web;
using System.Xml;
using Newtonsoft.Json;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.DB;
using Nornenia.DB; using static Nornenia.DB.DBAccess;
using Nornenia.Unify.Common;
using Nornenia.Unify.CommonItemURI;
using NameValue = Nornenia.Unify.CommonItemURI.NameValue;

namespace Nornenia.Unify.WCF
{
   using CommonItemURI = global::Nornenia.API.ItemURI;
   public partial class UnifyWcf : IUnifyWcf, IUnifyFeed
   {
      /// <summary>
      /// Returns 0 on any input it cannot resolve: a null request or pair, an empty pair, an
      /// unparseable URI or an unknown column name. Otherwise it returns the backend position
      /// shifted past the related-content links.
      /// </summary>
      public int DocListGetPostionForJumpTo(DocListPageRequest request, NameValue nameValue)
      {
         log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
         log.Debug(() => $"request={request} nameValue={nameValue}");
         // Name and value must both be present; IsEmpty and HasValue are checked separately from
         // the null and empty Name checks.
         if (request == null || nameValue == null || string.IsNullOrEmpty(nameValue.Name) || nameValue.IsEmpty || !nameValue.HasValue)
         {
            log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
            log.Debug($"result={0}");
            return 0;
         }
         // The cast yields null when Uri is not a string, and TryCreateItemUri then leads to the
         // early return below instead of an exception.
         var parsedUri = TryCreateItemUri(request.Uri as string);
         var originalItemUri = parsedUri == null ? null : new Nornenia.API.ItemUriUtil(parsedUri);
         if (originalItemUri == null)
         {
            log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
            log.Debug($"result={0}");
            return 0;
         }
         // The hierarchy ID and the first primary key of the original item URI select the schema.
         // Convert.ToInt32 throws if that key is not numeric.
         var schemaMap = SchemaRetriever.GetSchema(
             SchemaDetails.Documents,
             originalItemUri.OriginalItemURI(class_name).HierarchyID,
             Convert.ToInt32(originalItemUri.OriginalItemURI(class_name).FirstPrimaryKeyAsString)
             );
         // Only the first column mapped to the property name is used.
         var columnName = schemaMap.FindColumnNames(nameValue.Name).FirstOrDefault();
         if (columnName == null)
         {
            log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
            log.Debug($"result={0}");
            return 0;
         }
         // The schema map is passed in, so BuildSearchParams does not fetch it a second time.
         var extendedSearchCriterias = BuildSearchParams(SchemaDetails.Documents, request.Filter, originalItemUri, schemaMap);
         var searchOptions = BuildSearchOptions(request, schemaMap);
         // A prefix match on the target column, kept apart from the list filters: a value of "Ab"
         // becomes the pattern "Ab%".
         var searchParams = new List<SearchParam> { new SearchParam(columnName, false, SearchOperator.Like, nameValue.Value + "%") };
         // A null result from the backend is treated as position 0, meaning no match.
         var returnPosition = norneniaWcf.HierarchyGetDocumentPosition((string)originalItemUri.OriginalItemURI(class_name), extendedSearchCriterias, searchParams, searchOptions)?.Position ?? 0;
         var relatedCount = CountLinkedDocuments(originalItemUri);
         // Only a found position is shifted. For example, a position of 5 with 2 counted links
         // gives 7, while 0 stays 0.
         returnPosition = returnPosition > 0 ? returnPosition + relatedCount : returnPosition;
         log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
         log.Debug($"result={returnPosition}");
         return returnPosition;
      }

      /// <summary>
      /// Counts RelatedContent links that point at the item, including only those whose source
      /// document can be loaded by the current caller.
      /// </summary>
      private int CountLinkedDocuments(Nornenia.API.ItemUriUtil itemUri)
      {
         int count = 0;
         var itemLinks = norneniaWcf.ItemLink_GetLinksToTarget((string)itemUri.OriginalItemURI(class_name), null, null, ItemLinkType.RelatedContent);
         // Links whose AttributeValue does not parse as an item URI are skipped before any
         // document lookup.
         foreach (var itemLink in itemLinks.Where(f => TryCreateItemUri(f.AttributeValue) != null))
         {
            try
            {
               // A null document or an UnauthorizedAccessException leaves the link out of the
               // count, so documents the caller cannot see do not shift the position.
               if (GetDocument(itemLink.Source.ShortUrl, false) == null)
               {
                  continue;
               }
               count++;
            }
            catch (UnauthorizedAccessException)
            {
            }
         }
         return count;
      }

      /// <summary>
      /// Sort entries keep their request order. Entries whose property name has no mapped column
      /// are dropped silently.
      /// </summary>
      private SearchOptions BuildSearchOptions(DocListPageRequest request, SchemaMap schemaMap)
      {
         List<SortOptions> sortedColumns = new List<SortOptions>();
         if (request.Sort != null)
         {
            if (request.Sort.Count > 0)
            {
               foreach (var item in request.Sort)
               {
                  // The null-conditional lets a null list from FindColumnNames count as an unknown
                  // column.
                  string columnName = schemaMap.FindColumnNames(item.PropertyName)?.FirstOrDefault();
                  if (columnName != null)
                  {
                     sortedColumns.Add(new SortOptions(columnName, item.Direction));
                  }
               }
            }
         }
         // Page and page size are passed through unchanged from the request.
         return new SearchOptions
         {
            Page = request.RequestedIndex,
            PageSize = request.PageSize,
            SortedColumns = sortedColumns
         };
      }


      /// <summary>
      /// The retriever is built on first use from the service, the element format manager and a
      /// null third argument, then reused for later calls.
      /// </summary>
      ISchemaRetriever SchemaRetriever
      {
         get
         {
            return schemaRetriever ?? (schemaRetriever = new Messages.SchemaRetriever(norneniaWcf, elementFormatManager, null));
         }
      }

      /// <summary>
      /// Created lazily like SchemaRetriever. The channel-filter delegate is only invoked when the
      /// builder calls it.
      /// </summary>
      IElementListResultBuilder ElementListResultBuilder
      {
         get
         {
            return elementListResultBuilder ?? (elementListResultBuilder = new ElementListResultBuilder(SchemaRetriever, () => FetchChannelDetail_EMMChannelsFilter(null)));
         }
      }

      /// <summary>
      /// Builds filter conditions followed by the fixed conditions for the schema. Filters whose
      /// property has no mapped column are ignored.
      /// </summary>
      private List<SearchParam> BuildSearchParams(SchemaDetails schema, List<DocListFilter> filters, Nornenia.API.ItemUriUtil itemUri, SchemaMap schemaMap = null)
      {
         List<SearchParam> searchParams = new List<SearchParam>();
         if (filters != null)
         {
            if (filters.Count > 0)
            {
               // The schema is fetched here only when the caller passed none and at least one
               // filter needs mapping.
               if (schemaMap == null)
               {
                  schemaMap = SchemaRetriever.GetSchema(
                    schema,
                    itemUri.OriginalItemURI(class_name).HierarchyID,
                    Convert.ToInt32(itemUri.OriginalItemURI(class_name).FirstPrimaryKeyAsString)
                );
               }
               foreach (DocListFilter filter in filters)
               {
                  var columnName = schemaMap.FindColumnNames(filter.PropertyName)?.FirstOrDefault();
                  if (columnName != null)
                  {
                     AddFilterParam(searchParams, filter, columnName);
                  }
               }
            }
         }
         // The schema switch runs even with no filters, so an unsupported schema always throws.
         switch (schema)
         {
            case SchemaDetails.Documents:
               // Rows are restricted to those whose IsDocumentCol is null.
               searchParams.Add(new SearchParam(Documents.IsDocumentCol, false, SearchOperator.IsNull, null));
               // The DocTypeId > 0 condition is skipped when a site item's ApplicationName equals
               // the current application name.
               if (!SiteItems.Exists(m => m.ApplicationName == Nornenia.API.Extensions.Name()))
               {
                  searchParams.Add(new SearchParam(Documents.DocTypeIdCol, false, SearchOperator.GreaterThan, 0));
               }
               break;
            case SchemaDetails.Elements:
               searchParams.Add(new SearchParam(Elements.ElementIsDeletedCol, false, SearchOperator.Equals, 0));
               break;
            default:
               throw new NotImplementedException($"schema {schema} is not implemented yet for {itemUri} ");
         }
         return searchParams;
      }

      /// <summary>
      /// Maps each client operator to one SearchParam that carries the filter's Not flag. An
      /// operator without a case adds nothing.
      /// </summary>
      private void AddFilterParam(List<SearchParam> searchParams, DocListFilter filter, string columnName)
      {
         switch (filter.Operator)
         {
            case DocListFilterOperator.Equals:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Equals, filter.Value));
               break;
            case DocListFilterOperator.NotEquals:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.NotEquals, filter.Value));
               break;
            case DocListFilterOperator.GreaterThan:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.GreaterThan, filter.Value));
               break;
            case DocListFilterOperator.LessThan:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.LessThan, filter.Value));
               break;
            case DocListFilterOperator.DateIs:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Date, filter.Value));
               break;
            case DocListFilterOperator.Like:
               // Like passes the client's pattern as given, while the three cases below escape the
               // value before adding wildcards.
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Like, filter.Value));
               break;
            case DocListFilterOperator.Contains:
               // With SanitizeValue, "a_b" becomes "%a[_]b%", so the underscore is matched
               // literally.
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Like, string.Format("%{0}%", SanitizeValue(filter.Value))));
               break;
            case DocListFilterOperator.StartsWith:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Like, string.Format("{0}%", SanitizeValue(filter.Value))));
               break;
            case DocListFilterOperator.EndsWith:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.Like, string.Format("%{0}", SanitizeValue(filter.Value))));
               break;
            case DocListFilterOperator.IncludedInMultiple:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.In, filter.Value));
               break;
            case DocListFilterOperator.IsContainedInMultiple:
               searchParams.Add(new SearchParam(columnName, filter.Not, SearchOperator.NotIn, filter.Value));
               break;
         }
      }

      /// <summary>
      /// Null, empty and non-string values are returned unchanged. Only non-empty strings are
      /// rewritten.
      /// </summary>
      private object SanitizeValue(object value)
      {
         string strValue = value as string;
         if (string.IsNullOrEmpty(strValue))
         {
            return value;
         }
         else
         {
            // Wraps _ and % in brackets so they match literally, and doubles single quotes. For
            // example, "5%_x'y" becomes "5[%][_]x''y".
            var result = strValue.Replace("_", "[_]").Replace("%", "[%]").Replace("\'", "\'\'");
            if (archiveConfig.dbType == DatabaseType.MySql)
            {
               // This runs after quote doubling, so an input of \' has already become \'' and is
               // turned into \''' here.
               result = result.Replace("\\\'", "\\\'\'");
            }
            return result;
         }
      }
      /// <summary>
      /// A null field falls back to the String mapping through DbType.String. Any DbType without
      /// its own case also maps to String.
      /// </summary>
      private static DocListPropertyType MapPropertyType(HierarchyCommon.RepositoryField field)
      {
         switch (field?.DbType ?? DbType.String)
         {
            case DbType.String:
            case DbType.Guid:
            case DbType.AnsiString:
            case DbType.StringFixedLength:
            case DbType.AnsiStringFixedLength:
               return DocListPropertyType.String;

            case DbType.Int32:
            case DbType.UInt32:
               return DocListPropertyType.Int;

            case DbType.Boolean:
               return DocListPropertyType.Bool;

            case DbType.Int64:
            case DbType.UInt64:
               return DocListPropertyType.Long;

            case DbType.Int16:
            case DbType.UInt16:
               return DocListPropertyType.Short;

            case DbType.Decimal:
            case DbType.Double:
            case DbType.Currency:
               return DocListPropertyType.Decimal;

            case DbType.Single:
               return DocListPropertyType.Float;

            case DbType.DateTime:
            case DbType.Date:
            case DbType.Time:
            case DbType.DateTime2:
               return DocListPropertyType.DateTime;

            case DbType.DateTimeOffset:
               return DocListPropertyType.DateTimeOffset;

            case DbType.SByte:
            case DbType.Byte:
               return DocListPropertyType.Byte;

            // These four DbType values are reported as byte arrays.
            case DbType.Xml:
            case DbType.VarNumeric:
            case DbType.Object:
            case DbType.Binary:
               return DocListPropertyType.ByteArray;

            default:
               return DocListPropertyType.String;
         }
      }

      /// <summary>
      /// Calls the async template service synchronously for the current user and document. It
      /// returns either the full template or the DocTemplateInfo built from it.
      /// </summary>
      public inPoint.Common.DocTemplates.DocTemplateInfoBase DocTemplate_CreateOrGet(string documentItemUri, bool returnTemplate, string pluginVersionForOldStyleTemplates)
      {
         log.MyInfo(Nornenia.API.Extensions.MethodName(), class_name);
         log.Debug($"documentItemUri={documentItemUri}");
         log.Debug(() => $"returnTemplate={returnTemplate}");
         log.Debug($"pluginVersionForOldStyleTemplates={pluginVersionForOldStyleTemplates}");
         // The user URI comes from the access token. The tenant is -1 when there is no current
         // user, and the process type is always Create. Tee logs the tuple and passes it on
         // unchanged.
         var request = (
            User: CommonItemURI.Create(AccessToken as string),
            DocumentId: CommonItemURI.Create(documentItemUri),
            TenantId: norneniaWcf.CurrentNorneniaUser?.TenantId ?? -1,
            ProcessType: ProcessType.Create).Tee(t => log.Debug(() => $"request:{t}"));
         // RunSync blocks the calling thread until the awaited backend call completes.
         DocTemplateInfoBase doc = AsyncHelpers.RunSync<DocTemplateInfoFull>(async () =>
         {
            var template = await norneniaWcf.DocTemplate_CreateOrGet(
               new DocTemplateCreateOrGetRequestFull()
               {
                  User = request.User,
                  DocumentId = request.DocumentId,
                  TenantId = request.TenantId,
                  ProcessType = request.ProcessType
               },
               pluginVersionForOldStyleTemplates);
            return template;
         }
         );
         // When the full template is not wanted, the result is replaced by DocTemplateInfo.Create
         // built from it.
         if (!returnTemplate)
         {
            doc = DocTemplateInfo.Create(doc);
         }
         // With debug logging on, the result is written as JSON, with the tripled braces emitting
         // literal braces around it. Otherwise only its string form is logged.
         if (log.IsDebugEnabled)
         {
            log.Info(() => $"results JSON:{{{doc.ToJSON(true)}}}");
         }
         else
         {
            log.Info(() => $"results {doc}");
         }
         return doc;
      }
   }
}
