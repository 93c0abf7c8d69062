/*
 * A serializable NorneniaException subtype whose three constructors only call the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class RootNodeException : NorneniaException
  {
    public RootNodeException()
    {}
  
    /// <summary>
    /// args is a plain array, so callers must build it explicitly.
    /// </summary>
    public RootNodeException(object source, object[] args) : base (source, args) {}

    public RootNodeException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
