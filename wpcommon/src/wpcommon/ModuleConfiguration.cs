/*
 * Reads string values from an XML configuration file, found either in the bin folder under an
 * assembly's directory or at a path given directly. The document is loaded on the first Value call
 * and kept for the life of the instance, and load or lookup failures are rethrown as
 * ApplicationException.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using log4net;


namespace wpcommon
{
	public class ModuleConfiguration
	{
		string _fileName ;
		XmlDocument _doc = null;

		public ModuleConfiguration(Assembly ass)
		{
			FileInfo fi = new FileInfo( ass.Location );
			// For an assembly at C:\app\x.dll this gives C:\app\bin\ProcessEmailConfiguration.xml.
			_fileName = fi.Directory.FullName  + "\\bin\\ProcessEmailConfiguration.xml";
		}

		public ModuleConfiguration(string configurationFileName)
		{
			_fileName = configurationFileName;
		}

		private static readonly ILog log = log4net.LogManager.GetLogger( "ModuleConfiguration" );

		public string Value(string name)
		{
			loadDoc();		

			try
			{
				// The name is appended to /item/, so it may be a nested path such as a/b. If no
				// node matches, reading InnerText throws, and the catch turns that into the
				// ApplicationException below.
				return _doc.SelectSingleNode("/item/" + name).InnerText;
			}
			catch( Exception ex )
			{
				string error = "Could not read configuration value: " + ex.Message;
				log.Error( error );
				throw new ApplicationException( error );
			}
		}

		private void loadDoc()
		{
			try
			{
				if( _doc == null )
				{
					_doc = new XmlDocument();
					_doc.Load( _fileName );
				}
			}
			catch( Exception )
			{
				throw new ApplicationException( "Could not load wpcommon Configuration file at " + _fileName  );
			}

		}
	}
}
