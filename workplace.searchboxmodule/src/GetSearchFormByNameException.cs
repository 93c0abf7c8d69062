/*
 * A serializable NorneniaException subtype whose constructors pass their arguments straight
 * through to the base.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class GetSearchFormByNameException : NorneniaException
  {
    public GetSearchFormByNameException()
    {}
  
    public GetSearchFormByNameException(object source, params object[] args) : base (source, args) {}

    /// <summary>
    /// The runtime uses this to restore the exception from serialized data.
    /// </summary>
    public GetSearchFormByNameException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
