/*
 * A serializable NorneniaException subtype whose constructors add no fields and forward to the
 * base.
 */
using System;
using System.Runtime.Serialization;

using Nornenia;

namespace workplace.searchboxmodule
{
  [Serializable]
  public class DeleteUserFormException : NorneniaException
  {
    public DeleteUserFormException()
    {}
  
    /// <summary>
    /// Without params, the values must arrive as one explicit array.
    /// </summary>
    public DeleteUserFormException(object source, object[] args) : base (source, args) {}

    public DeleteUserFormException(SerializationInfo info, StreamingContext context) : base(info, context)
    {}
  }
}
