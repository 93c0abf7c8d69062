/*
 * A serializable NorneniaException subtype whose constructors forward unchanged to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class PublishSearchformException : NorneniaException
  {
    public PublishSearchformException()
    {}
  
    /// <summary>
    /// params allows the values to follow the source inline.
    /// </summary>
    public PublishSearchformException(object source, params object[] args) : base (source, args) {}

    public PublishSearchformException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
