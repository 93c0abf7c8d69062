/*
 * An obsolete importer that loads one component, with its dependent components, through a given
 * connection, transaction and schema.
 */
using System;
using System.Data;
using Nornenia.DB; using static Nornenia.DB.DBAccess;

namespace Nornenia.API.Loader
{
	#region ILoader

	[Obsolete]
	public interface ILoader
	{
		void Import(IComponent component, NorneniaDBConnection con, IDbTransaction trans, string schema, params IComponent[] depObjects);
	}

	#endregion
}
