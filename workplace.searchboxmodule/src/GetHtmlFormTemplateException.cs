/*
 * A serializable NorneniaException subtype offering empty, message, message-with-inner,
 * serialization and source-with-values constructors, all of which forward to the base class.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
    public class GetHtmlFormTemplateException : NorneniaException
  {
    public GetHtmlFormTemplateException()
    {}

    public GetHtmlFormTemplateException(string msg) : base(msg)
    {}

    /// <summary>
    /// This keeps the causing exception together with the message.
    /// </summary>
    public GetHtmlFormTemplateException(string msg, Exception inner) : base(msg, inner)
    {}
    
    public GetHtmlFormTemplateException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
    
    /// <summary>
    /// Because of params, the values after the source can be listed inline.
    /// </summary>
    public GetHtmlFormTemplateException(object source, params object[] args) : base (source, args) {}

  }
}
