/*
 * Marker attributes that tag assemblies and classes as model or view plugins for discovery by
 * reflection, plus an assembly attribute naming a task type.
 */
using System;

namespace workplace.plugin
{
	[AttributeUsage(AttributeTargets.Assembly)]
	public class WorkplaceModelPluginAssembly: Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public class WorkplaceViewPluginAssembly: Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class WorkplaceModelPlugin: Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class WorkplaceViewPlugin: Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Assembly)]
	public class AsyncTaskAttribute : Attribute
	{
		private Type taskType;

		/// <summary>
		/// The type is stored unchecked.
		/// </summary>
		public AsyncTaskAttribute(Type taskType)
		{
			this.taskType = taskType;
		}

		public Type TaskType
		{
			get
			{
				return taskType;
			}
		}
	}
}
