/*
 * A serializable NorneniaException subtype that adds no members, and each of whose constructors
 * forwards to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
  public class GetLookupTableRowsParentException : NorneniaException
  {
    public GetLookupTableRowsParentException()
    {}
  
    /// <summary>
    /// With params, the extra values can be given inline or as an array.
    /// </summary>
    public GetLookupTableRowsParentException(object source, params object[] args) : base (source, args) {}

    public GetLookupTableRowsParentException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
