/*
 * Contract for obtaining SchemaMap column sets, chosen by hierarchy and folder, by hierarchy and
 * tenant, or by element format, or as the default or mail schema.
 */
namespace Nornenia.Unify.WCF
{
	using Nornenia.API;
	using Nornenia.Unify.Common;

	public interface ISchemaRetriever
	{
		SchemaMap GetSchema(SchemaDetails details, int hierarchyId, int folderId);

		SchemaMap GetDefaultSchema(SchemaDetails details);

		SchemaMap GetMailSchema(SchemaDetails details);

		SchemaMap GetFlatAUSchemaInternal(SchemaDetails details, int hierarchyId, int tenantId);

		SchemaMap GetSchemaForFormat(SchemaDetails details, Nornenia.Unify.Common.ElementFormat format);

		/// <summary>
		/// Looks up a column by its common name in one element format and returns its view settings
		/// in another.
		/// </summary>
		ElementFieldViewSettings MapElementFieldByCommonName(
			string columnName,
			Nornenia.Unify.Common.ElementFormat sourceFormat,
			Nornenia.Unify.Common.ElementFormat destinationFormat);
	}
}
