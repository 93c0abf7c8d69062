/*
 * Holds three strings and an int, each read and written through a public property that forwards to
 * a private auto-property.
 */
using System;
using Nornenia.Common;

namespace workplace.resultbox
{
    public class Content
    {
        private string _eid { get; set; }
        private int _version { get; set; }
        private string _conId { get; set; }
        private string _localName { get; set; }

        /// <summary>
        /// Until set, the strings stay null and Version stays zero.
        /// </summary>
        public Content()
        {
        }

        public string Eid { get => _eid; set => _eid = value; }
        public int Version { get => _version; set => _version = value; }
        public string ConId { get => _conId; set => _conId = value; }
        public string LocalName { get => _localName; set => _localName = value; }

    }

}
