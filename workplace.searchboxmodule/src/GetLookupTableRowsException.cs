/*
 * A serializable NorneniaException subtype whose constructors carry no logic beyond calling the
 * matching base constructor.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class GetLookupTableRowsException : NorneniaException
  {
    public GetLookupTableRowsException()
    {}
  
    /// <summary>
    /// With params, any number of values may follow the source.
    /// </summary>
    public GetLookupTableRowsException(object source, params object[] args) : base (source, args) {}

    public GetLookupTableRowsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
