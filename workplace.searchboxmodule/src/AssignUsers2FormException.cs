/*
 * A serializable NorneniaException subtype whose constructors add no state and pass their
 * arguments straight to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class AssignUsers2FormException : NorneniaException
  {
    public AssignUsers2FormException()
    {}
  
    /// <summary>
    /// Because of params, callers can list the values inline after the source.
    /// </summary>
    public AssignUsers2FormException(object source, params object[] args) : base (source, args) {}

    public AssignUsers2FormException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
