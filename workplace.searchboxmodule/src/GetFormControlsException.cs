/*
 * A serializable NorneniaException subtype that can be created only with no arguments or from
 * serialized data.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class GetFormControlsException : NorneniaException
  {
    public GetFormControlsException()
    {}

    public GetFormControlsException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
	
  }
}
