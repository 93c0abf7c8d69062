/*
 * A NotImplementedException subtype, so existing NotImplementedException handlers also catch it.
 * The message is optional.
 */
using System;

namespace wpcommon
{
    [Serializable]
    public class Nornenia4NotImplementedException:NotImplementedException
    {
        public Nornenia4NotImplementedException() {
        }
        public Nornenia4NotImplementedException(string msg) : base(msg) {
        }
    }
}
