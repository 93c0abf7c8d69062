/*
 * Parses and rebuilds an item address: the module prefix, a base item path, a fixed run of
 * '@Key=value' parts, then '@1' and an XPath. The constructor and load fill the fields and derive
 * HierarchyID and HierarchyPath from the base path. Url, EncodedUrl and ParentUrl write the same
 * layout back, HTML-encoded. The levelPages list is shared state: parsing fills it, the level-page
 * methods push, change and pop its last entry, and the builders join it with commas.
 */
using System;
using System.Collections;
using Nornenia.Archive;
using System.Xml.Serialization;

namespace Nornenia.API
{
	public class XmlItemURI : ItemURI
	{
		int				schemaID;
		string			archiveUnit = "";
		int				archiveUnitID;
		/// <summary>
		/// One page number per XML level; the last entry is the deepest level, since
		/// AddNewXmlLevelPage appends there and ParentUrl drops it.
		/// </summary>
		[XmlArrayItem(typeof(int))]
		ArrayList		levelPages = new ArrayList(); // to je broj strane razine
		string			seUrlPath = "";
		string			xPathPrefix; // xpathprefix
		string			xPath = "";
		string			parentXPath = ""; // to je xpath roditelja
		/// <summary>
		/// Set only by parsing and exposed read-only through XmlLevel.
		/// </summary>
		int				xmlLevel = 0;
		int				docFlatFileIndex;

        public int DocFlatFileIndex { get { return docFlatFileIndex; } set { docFlatFileIndex = value; } }
		public string ArchiveUnit {  get { return archiveUnit; } set { archiveUnit = value; } }
		public int ArchiveUnitID {  get { return archiveUnitID; } set { archiveUnitID = value; } }
		/// <summary>
		/// The setter drops the first ItemURI.DefaultSchema.Length characters, so a value that
		/// begins with the default schema is stored without it.
		/// </summary>
		public string SeUrl {  get { return seUrlPath; } set { seUrlPath = value.Substring( ItemURI.DefaultSchema.Length ); } }
		
		public  string	XPathPrefix {  get { return xPathPrefix; } set { xPathPrefix = value;	} }
		public  string  XPath {  get { return xPath; } set { xPath = value;	} }
		public  int		SchemaID {  get { return schemaID; } set { schemaID = value; } }
		public int XmlLevel { get { return xmlLevel; } }
		
		public XmlItemURI()
		{
			module = "Nornenia.API://Archive";
		}

		/// <summary>
		/// Keys must come in the fixed order, each with exactly one '='; a wrong key, a missing
		/// part or a non-numeric number throws.
		/// </summary>
		public XmlItemURI( string url ) : this()
		{
			if ( url.IndexOf( module ) != 0) throw new Exception( "Malformed XmlItemURI URI, first part must be '" + module + "'."); 

			// Skips the module and the one separator character after it, so the base item path starts
			// right after them.
			int moduleStartIndex = module.Length + 1;
			// If '@SchemaID=' is absent this is -1, and the Substring below throws for a negative
			// length.
			int moduleEndIndex = url.IndexOf("@SchemaID=");

			seUrlPath = url.Substring( moduleStartIndex, moduleEndIndex - moduleStartIndex );

			// HierarchyID and HierarchyPath come from parsing the base path as an ordinary ItemURI
			// with the default schema put back in front.
			ItemURI seUrl = new ItemURI( ItemURI.DefaultSchema + SeUrl );
			HierarchyID = seUrl.HierarchyID;
			HierarchyPath = seUrl.HierarchyPath;

			// grab rest of URL
			string rest = url.Substring( moduleEndIndex + 1);

			// parse properties of URL
			string[] properties = rest.Split('@');
			// Skipping the '@' at moduleEndIndex makes properties[0] 'SchemaID=3'. The switch is
			// positional, so part i must hold the i-th key; parts 7 and up, the '1'-led XPath and
			// any '@'-split pieces of it, match no case and are ignored.
			for ( int i = 0; i < properties.Length; i++)
			{
				// A value with an extra '=' makes pair longer than 2 and throws; one with '@'
				// shifts every later part to the wrong index.
				string[] pair = properties[i].Split('=');
				switch( i)
				{
					case 0:		// index of schema
						if ( pair.Length == 2)
						{
							// Convert.ToInt32 throws FormatException for text that is not an
							// integer, here and in the other numeric parts.
							if ( pair[0] == "SchemaID") SchemaID = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 1:		// EID
						if ( pair.Length == 2)
						{
							if ( pair[0] == "EID") Eid = new EID( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 2:		// FlatFileIndex from application's level page container
						if ( pair.Length == 2)
						{
							if ( pair[0] == "Level") docFlatFileIndex = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 3:		// archiveunit on which schema applies at time of creation
						if ( pair.Length == 2)
						{
							if ( pair[0] == "ArchiveUnit") archiveUnit = pair[1];
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 4:		// archive unit id
						if ( pair.Length == 2)
						{
							if ( pair[0] == "ArchiveUnitID") archiveUnitID = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 5:		//index of item in levelpage
						if ( pair.Length == 2)
						{
							if ( pair[0] == "LevelPageNumber")
							{
								string[] values = pair[1].Split(',');
								// Entries are appended after any levelPages already holds; '2,5'
								// adds 2 then 5.
								foreach ( string value in values) levelPages.Add( Convert.ToInt32( value));
							}
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 6:		//prefix to xpath which defines path to   document aka oridigatory container
						if ( pair.Length == 2)
						{
							if ( pair[0] == "XPathPrefix") xPathPrefix = pair[1];
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;
				}
			}
			// The XPath comes from the raw text after the first '@1', not from the split parts, so
			// it may contain '@' or '='.
			xPath = rest.Substring( rest.IndexOf("@1") + "@1".Length);	// xpath
			int		slashIndex = 0;
			slashIndex = xPath.LastIndexOf('/');
			string[] parentPath = xPath.Split('/');
			// Example: 'a/b/c' splits into 3 segments, so xmlLevel is 4, and the last '/' at index
			// 3 gives parentXPath 'a/b'.
			xmlLevel = parentPath.Length + 1;
			// With no '/' (index -1) or only a leading one (index 0), parentXPath stays empty, and
			// ParentUrl then returns the plain item URI.
			if ( slashIndex > 0) parentXPath = xPath.Substring(0,slashIndex);	// Parent Xpath
		}

		/// <summary>
		/// Builds the layout the parser reads, then HTML-encodes it, so characters such as '&amp;'
		/// or '&lt;' appear as entities; Eid must be set, since PathFormat is called on it.
		/// </summary>
		public string EncodedUrl
		{
			get
			{
				string levelPageNumbers = "";
				// An empty list is written as '1'; pages 2 and 5 become '2,5'.
				if ( levelPages.Count > 0)
				{
					for ( int i = 0; i < levelPages.Count; i++)
						if ( i == 0) levelPageNumbers = levelPages[i].ToString();
						else levelPageNumbers = levelPageNumbers + "," + levelPages[i]?.ToString();
				}
				else levelPageNumbers = "1";

				return System.Web.HttpUtility.HtmlEncode( 
						module 
						+ "/" + seUrlPath 
						+ "@SchemaID=" + schemaID.ToString()
						+ "@EID=" + Eid.PathFormat()
						+ "@Level=" + docFlatFileIndex.ToString()
						+ "@ArchiveUnit=" + archiveUnit
						+ "@ArchiveUnitID=" + archiveUnitID.ToString()
						+ "@LevelPageNumber=" + levelPageNumbers
						+ "@XPathPrefix=" + xPathPrefix
						+ "@1" + xPath);
			}
		}

		/// <summary>
		/// Points one step up: drops the last level page and uses parentXPath instead of xPath.
		/// Pages [2, 5, 3] become '2,5'; a single [4] stays '4'; an empty list throws
		/// ArgumentOutOfRangeException at levelPages[0].
		/// </summary>
		public string ParentUrl()
		{
			string levelPageNumbers = "";
			if ( levelPages.Count > 1)
			{
				for ( int i = 0; i < levelPages.Count - 1; i++)
					if ( i == 0) levelPageNumbers = levelPages[i].ToString();
					else levelPageNumbers = levelPageNumbers + "," + levelPages[i]?.ToString();
			}
			else levelPageNumbers = levelPages[0].ToString();

			string newUrl = "";
			// With no parent XPath the result is the base item URI in the default schema, still
			// HTML-encoded.
			if ( parentXPath == "") newUrl = ItemURI.DefaultSchema + seUrlPath;
			else newUrl = module 
						+ "/" + seUrlPath 
						+ "@SchemaID=" + schemaID.ToString()
						+ "@EID=" + Eid.PathFormat()
						+ "@Level=" + docFlatFileIndex.ToString()
						+ "@ArchiveUnit=" + archiveUnit
						+ "@ArchiveUnitID=" + archiveUnitID.ToString()
						+ "@LevelPageNumber=" + levelPageNumbers
						+ "@XPathPrefix=" + xPathPrefix
						+ "@1" + parentXPath;
			return System.Web.HttpUtility.HtmlEncode(newUrl);
		}

		/// <summary>
		/// The same base URI the parser uses for HierarchyID and HierarchyPath, with none of the
		/// '@' parts.
		/// </summary>
		public ItemURI GetItemUri()
		{
			return new ItemURI( ItemURI.DefaultSchema + seUrlPath);
		}

		/// <summary>
		/// Gives exactly the same string as EncodedUrl, HTML-encoding included.
		/// </summary>
		public string Url
		{
			get
			{
				string levelPageNumbers = "";
				if ( levelPages.Count > 0)
				{
					for ( int i = 0; i < levelPages.Count; i++)
						if ( i == 0) levelPageNumbers = levelPages[i].ToString();
						else levelPageNumbers = levelPageNumbers + "," + levelPages[i]?.ToString();
				}
				else levelPageNumbers = "1";

				return System.Web.HttpUtility.HtmlEncode( 
						module 
+ "/" + seUrlPath 
+ "@SchemaID=" + schemaID.ToString()
+ "@EID=" + Eid.PathFormat()
+ "@Level=" + docFlatFileIndex.ToString()
+ "@ArchiveUnit=" + archiveUnit
+ "@ArchiveUnitID=" + archiveUnitID.ToString()
+ "@LevelPageNumber=" + levelPageNumbers
+ "@XPathPrefix=" + xPathPrefix
+ "@1" + xPath);
			}
		}

		/// <summary>
		/// Same parse as the URL constructor on an existing instance; parsed pages follow any
		/// levelPages already held, and parentXPath keeps its old value when the new XPath has no
		/// inner '/'.
		/// </summary>
		public void load( string url)
		{
			if ( url.IndexOf( module) != 0) throw new Exception( "Malformed XmlItemURI URI, first part must be '" + module + "'."); 

			int moduleStartIndex = module.Length + 1;
			int moduleEndIndex = url.IndexOf("@SchemaID=");

			seUrlPath = url.Substring( moduleStartIndex, moduleEndIndex - moduleStartIndex );

			ItemURI seUrl = new ItemURI( ItemURI.DefaultSchema + SeUrl);
			HierarchyID = seUrl.HierarchyID;
			HierarchyPath = seUrl.HierarchyPath;

			// grab rest of URL
			string rest = url.Substring( moduleEndIndex + 1);

			// parse properties of URL
			string[] properties = rest.Split('@');
			for ( int i = 0; i < properties.Length; i++)
			{
				string[] pair = properties[i].Split('=');
				switch( i)
				{
					case 0:		// index of schema
						if ( pair.Length == 2)
						{
							if ( pair[0] == "SchemaID") SchemaID = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 1:		// EID
						if ( pair.Length == 2)
						{
							if ( pair[0] == "EID") Eid = new EID( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 2:		// FlatFileIndex from application's level page container
						if ( pair.Length == 2)
						{
							if ( pair[0] == "Level") docFlatFileIndex = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;


					case 3:		// archiveunit on which schema applies at time of creation
						if ( pair.Length == 2)
						{
							if ( pair[0] == "ArchiveUnit") archiveUnit = pair[1];
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 4:		// archive unit id
						if ( pair.Length == 2)
						{
							if ( pair[0] == "ArchiveUnitID") archiveUnitID = Convert.ToInt32( pair[1]);
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 5:		//index of item in levelpage
						if ( pair.Length == 2)
						{
							if ( pair[0] == "LevelPageNumber")
							{
								string[] values = pair[1].Split(',');
								foreach ( string value in values) levelPages.Add( Convert.ToInt32( value));
							}
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;

					case 6:		//prefix to xpath which defines path to   document aka oridigatory container
						if ( pair.Length == 2)
						{
							if ( pair[0] == "XPathPrefix") xPathPrefix = pair[1];
							else throw new Exception( "Malformed XmlItemURI URI.");
						}
						else throw new Exception( "Malformed XmlItemURI URI.");
						break;
				}
			}
			xPath = rest.Substring( rest.IndexOf("@1") + "@1".Length);	// xpath
			int		slashIndex = 0;
			slashIndex = xPath.LastIndexOf('/');
			string[] parentPath = xPath.Split('/');
			xmlLevel = parentPath.Length + 1;
			if ( slashIndex > 0) parentXPath = xPath.Substring(0,slashIndex);	// Parent Xpath
		}

		/// <summary>
		/// Adds a deeper level starting at page 1, so GetLastXmlLevelPage returns 1 right after.
		/// </summary>
		public void AddNewXmlLevelPage()
		{
			// na kraj dodaj broj 1 uvijek
			int		index = levelPages.Add( 1);
		}

		/// <summary>
		/// Reads the deepest level's page; an empty list throws ArgumentOutOfRangeException, as it
		/// does in ChangeLastXmlLevelPage.
		/// </summary>
		public int GetLastXmlLevelPage()
		{
			return Convert.ToInt32( levelPages[ levelPages.Count - 1]);
		}

		public void ChangeLastXmlLevelPage( int levelPageNumber)
		{
			levelPages[ levelPages.Count - 1] = levelPageNumber;
		}

		/// <summary>
		/// Unlike the two methods above, an empty list is left as is rather than throwing.
		/// </summary>
		public void RemoveLastXmlLevelPage()
		{
			if ( levelPages.Count > 0)
				levelPages.RemoveAt( levelPages.Count - 1);
		}
	}
}
