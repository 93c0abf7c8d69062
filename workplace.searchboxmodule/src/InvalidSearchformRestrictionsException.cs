/*
 * A serializable NorneniaException subtype that can be created empty or with a message, which is
 * passed to the base.
 */
using System;


using Nornenia;





namespace workplace.searchboxmodule
{
	[Serializable]
  public class InvalidSearchformRestrictionsException : NorneniaException
  {

    public InvalidSearchformRestrictionsException ()
    {
    }

    public InvalidSearchformRestrictionsException (string msg) : base (msg)
    {
    }

  }
}
