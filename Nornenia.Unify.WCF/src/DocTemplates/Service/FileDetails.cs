/*
 * Plain value pairing a file's name with its path, both shown when debugging.
 */
using System.Diagnostics;

namespace Nornenia.Unify.WCF.DocTemplates.Service
{
    [DebuggerDisplay("FileDetails({Name}, {Path})")]
    public struct FileDetails
    {
        public string Name;
        public string Path;
    }
}
