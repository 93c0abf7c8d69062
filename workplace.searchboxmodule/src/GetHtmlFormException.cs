/*
 * A serializable NorneniaException subtype whose constructors forward to the base and hold no
 * state of their own.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class GetHtmlFormException : NorneniaException
  {
    public GetHtmlFormException()
    {}
  
    /// <summary>
    /// Since args is not params, an array must be supplied.
    /// </summary>
    public GetHtmlFormException(object source, object[] args) : base (source, args) {}

    public GetHtmlFormException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}

  }
}
