/*
 * Serializable item column that adds nothing to BaseColumnCommon.
 */
using Nornenia;
using Nornenia.API.Loader;
using Nornenia.API.Result;
using System;
using wpcommon;

namespace SearchBoxCommon
{
    [Serializable]
    public class ItemColumn2 : BaseColumnCommon
    {

    }
}
