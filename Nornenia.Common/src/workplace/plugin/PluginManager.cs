/*
 * Finds plugins by reflection: an assembly qualifies only if it carries the given assembly-level
 * marker, and each type in it with the given class marker is created with its parameterless
 * constructor. loadassembly scans one file, while loadplugins scans the dlls in each subdirectory
 * of a plugin folder. Errors are logged and skipped, so callers get whatever instances could be
 * made, possibly an empty list.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Nornenia.Common;
using log4net;
using System.Collections.Generic;
using Nornenia.FTSearch.API;

namespace workplace.plugin
{
	public class PluginManager
	{
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public static IList loadmodelplugins(DirectoryInfo di)
		{
			return loadplugins(di, typeof(WorkplaceModelPluginAssembly), typeof(WorkplaceModelPlugin));
		}

		public static IList loadViewPlugins(DirectoryInfo di)
		{
			return loadplugins (di, typeof(WorkplaceViewPluginAssembly), typeof(WorkplaceViewPlugin));
		}

		public static IList loadviewassembly(FileInfo fi)
		{
			return loadassembly(fi, typeof(WorkplaceViewPluginAssembly), typeof(WorkplaceViewPlugin));
		}


		/// <summary>
		/// A load or GetTypes failure ends the scan of this file and returns the instances made so
		/// far.
		/// </summary>
		public static IList loadassembly(FileInfo fi, Type assemblyattr, Type classattr)
		{   
			IList plugins = new System.Collections.ArrayList();
			try
			{

				Assembly a = Assembly.LoadFrom(fi.FullName);
				if (a != null)
					if (a.GetCustomAttributes(assemblyattr, false).Length > 0)
					{
						foreach (Type t in a.GetTypes())
						{
							// A failing constructor skips only this type; the rest of the assembly
							// is still scanned.
							try
							{
								 if (t.GetCustomAttributes(classattr, false).Length > 0)
								{
								
								object pluginobject = Activator.CreateInstance(t);
								int i = plugins.Add(pluginobject);
								}
							}
							catch (Exception e2)
							{
								log.Error(String.Format("Error creating instance of \"{0}\"",fi.Name), e2);
							}
						}
					}
			}
			catch (Exception e)
			{
				log.Error(e.Message);
			}
			return plugins;
		}

		private static IList loadplugins(DirectoryInfo di, Type assemblyattr, Type classattr)
		{
			try {
				IList plugins = new System.Collections.ArrayList();

				foreach (DirectoryInfo pluginDir in di.GetDirectories()) {
					log.Debug("Loading plugins for " + pluginDir.FullName + " directory");
					// Each subdirectory name under the configured plugin path is added as a
					// private probing path, so the runtime also looks there when resolving
					// assemblies.
					string dllPath = wpcommon.ConfigurationFileManager.PluginPath + "/" + pluginDir.Name + "/";
					log.Debug("Adding private path " + dllPath);
					AppDomain.CurrentDomain.AppendPrivatePath(dllPath);
					// Only files directly inside each subdirectory are scanned; files in the top
					// folder itself and deeper folders are not.
					foreach (FileInfo fi in pluginDir.GetFiles("*.dll")) {
						try {
							Assembly a = Assembly.LoadFrom(fi.FullName);
							if (a != null) 
							{
								if (a.GetCustomAttributes(assemblyattr, false).Length > 0) 
								{
									foreach (Type t in a.GetTypes()) 
									{
										try 
										{
											if (t.GetCustomAttributes(classattr, false).Length > 0) 
											{
												object pluginobject = Activator.CreateInstance(t);
												plugins.Add(pluginobject);
											}
										} 
										catch (Exception e2) 
										{
											log.Error(String.Format("Error creating instance of \"{0}\"",fi.Name), e2);
										}
									}
								}
							}
						} 
						catch (Exception e) 
						{
							log.Error("" ,e);
						}
					}
				}

				return plugins;
			}
			catch (FileNotFoundException e)
			{
				log.Error("MDR Plugin Directory not found..." , e);
				throw e;
			}
		}
	}
}
