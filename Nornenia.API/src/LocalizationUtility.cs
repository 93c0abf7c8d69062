/*
 * Looks up captions cached by numeric id and language in a shared concurrent dictionary, and
 * replaces the caller's caption with the cached text on a hit.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Xml.Serialization;
using inPoint.Common;
using log4net;
using Nornenia.API;
using Nornenia.Archive;
using Nornenia.Archive.API;
using Nornenia.Unify.Common;
using System;
using System.Diagnostics;
using A = inPoint.Common.L10n;

namespace Nornenia.API
{
	public class LocalizationUtility
	{ 

		private static readonly ILog Logger = LogManager.GetLogger(A._("2031050A053C170A243E0E"));
        public static string WorkflowDesignerProcessName = A._("07171933194B2842042448051D32481E5B4209520D0B49055E0A224C1154352D1158001438142F20573316000A031717040C080A09");

        public static ConcurrentDictionary<string, string> localizedCaptions = new ConcurrentDictionary<string, string>();
        public static List<string> Languages = new List<string>();
        public static void GetCaption(string lang, int guid, ref string caption)
        {
            Process proc = Process.GetCurrentProcess();
            if (guid > 0)
            {
                // Inside the process named WorkflowDesignerProcessName, compared
                // case-insensitively, captions are never replaced; ids of zero or below are
                // skipped as well.
                if (!string.Equals(proc.ProcessName, WorkflowDesignerProcessName, StringComparison.InvariantCultureIgnoreCase))
                {

                    {
                        string key = guid + A._("04520055") + lang;
                        string value = null;
                        // On a miss the ref caption is left as passed in, so the caller's default
                        // stays. The key joins the id, a separator string and lang; for example,
                        // id 42 and lang de give 42, the separator, then de.
                        if (localizedCaptions.TryGetValue(key, out value))
                        {
                            caption = value;
                        }
                    }
                }
            }
        }

    }
}
