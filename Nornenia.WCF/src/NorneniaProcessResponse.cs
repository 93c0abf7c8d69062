/*
 * Carries a process call's result over WCF as a data contract: an array of processes plus an error
 * and log object. Every constructor chains to the parameterless one, so both members start
 * non-null; the others then replace the processes, the errors, or both by copying another
 * response.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>The processes a process call gives back, or its error (<see cref="_errors"/>).</summary>
    [DataContract]
    public partial class NorneniaProcessResponse
    {
        public NorneniaProcessResponse()
        {
            Processes = new NorneniaProcess[0];
            _errors = new NorneniaErrorsAndLogs();
        }

        public NorneniaProcessResponse(IEnumerable<NorneniaProcess> processes)
            : this()
        {
            // A null sequence gives an empty array and null entries are filtered out, so [p, null]
            // yields a one-element array.
            Processes = processes == null ? new NorneniaProcess[0] : processes.Where(p => p != null).ToArray();
        }

        public NorneniaProcessResponse(NorneniaProcess process)
            : this(process == null ? null : new[] { process })
        {
        }

        public NorneniaProcessResponse(NorneniaErrorsAndLogs errors)
            : this()
        {
            _errors = errors ?? new NorneniaErrorsAndLogs();
        }

        /// <summary>A copy of another response (processes and errors).</summary>
        public NorneniaProcessResponse(NorneniaProcessResponse other)
            : this()
        {
            if (other != null)
            {
                // Only the references are taken over, so the copy shares its array and error
                // object with other.
                Processes = other.Processes ?? new NorneniaProcess[0];
                _errors = other._errors ?? new NorneniaErrorsAndLogs();
            }
        }

        [DataMember]
        public NorneniaProcess[] Processes { get; set; }

        [DataMember]
        public NorneniaErrorsAndLogs _errors;
    }
}
