/*
 * An obsolete named list that yields the components it can export.
 */
using System;
using System.Collections.Generic;

namespace Nornenia.API.Loader
{
	#region IComponentList

	[Obsolete]
	public interface IComponentList
	{
		string Name { get; }

		List<IComponent> ExportableComponents();
	}

	#endregion
}
