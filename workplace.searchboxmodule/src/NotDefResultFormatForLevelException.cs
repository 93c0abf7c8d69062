/*
 * A serializable NorneniaException subtype offering empty, message, message-with-inner,
 * serialization and source-with-values constructors, each forwarding to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class NotDefResultFormatForLevelException : NorneniaException
  {
    public NotDefResultFormatForLevelException()
    {}

    public NotDefResultFormatForLevelException(string msg) : base(msg)
    {}

    /// <summary>
    /// This carries the causing exception along with the message.
    /// </summary>
    public NotDefResultFormatForLevelException(string msg, Exception inner) : base(msg, inner)
    {}
    
    public NotDefResultFormatForLevelException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
    
    /// <summary>
    /// With params, the values after the source can be written inline.
    /// </summary>
    public NotDefResultFormatForLevelException(object source, params object[] args) : base (source, args) {}

  }
}
