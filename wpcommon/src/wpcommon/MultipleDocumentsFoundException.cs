/*
 * A NorneniaException subtype with no extra members, constructed with or without a message.
 */
using System;
using Nornenia;

namespace wpcommon
{
    [Serializable]
    public class MultipleDocumentsFoundException:NorneniaException
    {
        public MultipleDocumentsFoundException() {
        }
        public MultipleDocumentsFoundException(string msg) : base(msg) {
        }
    }
}
