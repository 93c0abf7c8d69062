/*
 * A serializable NorneniaException subtype in which every constructor simply forwards to the base
 * class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
	[Serializable]
    public class UpdateHTMLFormException : NorneniaException
  {
    public UpdateHTMLFormException()
    {}
  
    /// <summary>
    /// params lets callers list the values inline.
    /// </summary>
    public UpdateHTMLFormException(object source, params object[] args) : base (source, args) {}

    public UpdateHTMLFormException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
