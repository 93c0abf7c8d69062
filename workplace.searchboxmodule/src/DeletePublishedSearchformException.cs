/*
 * A serializable NorneniaException subtype whose constructors delegate directly to the base class
 * and keep nothing themselves.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class DeletePublishedSearchformException : NorneniaException
  {
    public DeletePublishedSearchformException()
    {}
  
    /// <summary>
    /// Here args is a plain array, not params, so callers must build the array themselves.
    /// </summary>
    public DeletePublishedSearchformException(object source, object[] args) : base (source, args) {}

    public DeletePublishedSearchformException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
