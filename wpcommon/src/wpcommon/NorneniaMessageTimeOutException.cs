using System;
using Nornenia;

namespace wpcommon
{
    /// <summary>
    /// Exception raised when a message times out
    /// </summary>
    [Serializable()]
    public class NorneniaMessageTimeOutException : NorneniaException
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NorneniaMessageTimeOutException()
        {
            
        }        
    }
}
