/*
 * A serializable NorneniaException subtype that is constructed only with no arguments or from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class SearchFailedException : NorneniaException
  {
    public SearchFailedException()
    {}

    public SearchFailedException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  
  }
}
