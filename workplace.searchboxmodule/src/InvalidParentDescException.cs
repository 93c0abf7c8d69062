/*
 * A serializable NorneniaException subtype that has only a parameterless constructor.
 */
using System;


using Nornenia;






namespace workplace.searchboxmodule
{
	[Serializable]
    public class InvalidParentDescException : NorneniaException
  {

    public InvalidParentDescException ()
    {
    }
  }
}
