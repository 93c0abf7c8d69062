using Nornenia;
using Nornenia.API.Loader;
using Nornenia.API.Result;
using System;
using System.Diagnostics;
using wpcommon;

namespace SearchBoxCommon
{
    /// <summary>
    /// Empty subclass of BaseColumnCommon2; debugger shows field and caption.
    /// </summary>
    [Serializable, DebuggerDisplay("{DataField} {Caption}")]
    public partial class GridColumn3 : BaseColumnCommon2
    {
    }
}
