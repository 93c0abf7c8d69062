/*
 * A serializable NorneniaException subtype whose three constructors only forward their arguments
 * to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class GetHtmlSearchFormException : NorneniaException
  {
    public GetHtmlSearchFormException()
    {}
  
    /// <summary>
    /// args is not params, so the caller has to pass an array.
    /// </summary>
    public GetHtmlSearchFormException(object source, object[] args) : base (source, args) {}

    public GetHtmlSearchFormException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
