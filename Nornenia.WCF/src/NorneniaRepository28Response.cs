/*
 * Carries repository call results over WCF in two shapes. The full response holds a repository
 * array and an error and log object, and its constructors chain to the parameterless one so both
 * members start non-null. The minimal record copies six identifying fields of a repository for
 * listings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Nornenia.WCF
{
    /// <summary>The repositories a repository call gives back (format of version 28), or its error (<see cref="_errors"/>).</summary>
    [DataContract]
    public partial class NorneniaRepository28Response
    {
        public NorneniaRepository28Response()
        {
            Repositories = new NorneniaRepository[0];
            _errors = new NorneniaErrorsAndLogs();
        }

        public NorneniaRepository28Response(IEnumerable<NorneniaRepository> repositories)
            : this()
        {
            // A null sequence gives an empty array and null repositories are dropped, so right
            // after construction Repositories has no null entries.
            Repositories = repositories == null ? new NorneniaRepository[0] : repositories.Where(r => r != null).ToArray();
        }

        public NorneniaRepository28Response(NorneniaRepository repository)
            : this(repository == null ? null : new[] { repository })
        {
        }

        public NorneniaRepository28Response(NorneniaErrorsAndLogs errors)
            : this()
        {
            _errors = errors ?? new NorneniaErrorsAndLogs();
        }

        /// <summary>A copy of another response (repositories and errors).</summary>
        public NorneniaRepository28Response(NorneniaRepository28Response other)
            : this()
        {
            if (other != null)
            {
                Repositories = other.Repositories ?? new NorneniaRepository[0];
                _errors = other._errors ?? new NorneniaErrorsAndLogs();
            }
        }

        [DataMember]
        public NorneniaRepository[] Repositories { get; set; }

        [DataMember]
        public NorneniaErrorsAndLogs _errors;
    }

    /// <summary>The short form of a repository for listings: id, name, type, process and version tag.</summary>
    [DataContract]
    public partial class NorneniaRepository28MinimalResponse
    {
        public NorneniaRepository28MinimalResponse()
        {
        }

        /// <summary>
        /// Copies the listing fields only; quotas, archive and conversion settings are left out. A
        /// null repository throws NullReferenceException.
        /// </summary>
        public NorneniaRepository28MinimalResponse(NorneniaRepository repository)
        {
            Id = repository.Id;
            Name = repository.Name;
            Description = repository.Description;
            TypeNo = repository.TypeNo;
            ProcessId = repository.ProcessId;
            DistinctVersion = repository.DistinctVersion;
        }

        [DataMember] public int Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int TypeNo { get; set; }
        [DataMember] public int ProcessId { get; set; }
        [DataMember] public string DistinctVersion { get; set; }
    }
}
