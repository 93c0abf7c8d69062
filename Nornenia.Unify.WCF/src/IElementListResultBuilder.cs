/*
 * Contract for shaping element data into name/value pairs: one method maps column values from one
 * element format to another against a result schema, and the other builds extra rows for a single
 * item.
 */
namespace Nornenia.Unify.WCF
{
	using System.Collections.Generic;

	using Nornenia.API;
	using Nornenia.API.Result;
	using Nornenia.Unify.Common;

	public interface IElementListResultBuilder
	{
		IEnumerable<KeyValuePair<string, object>> BuildElementMapResult(
			IEnumerable<KeyValuePair<string, ColumnValue>> elementProperties,
			Nornenia.Unify.Common.ElementFormat elementFormat,
			SchemaMap resultColumns,
			Nornenia.Unify.Common.ElementFormat resultElementFormat);

		/// <summary>
		/// Statuses arrive as a Lazy dictionary, so it is only built if an implementation reads its
		/// Value.
		/// </summary>
		IEnumerable<KeyValuePair<string, object>> BuildSpecialRows(
			SchemaMap resultColumns,
			ItemURI itemURI,
			ItemRow element,
			System.Lazy<Dictionary<string, Nornenia.Unify.Common.ItemStatuses>> statuses);
	}
}
