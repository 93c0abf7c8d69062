/*
 * Supporting types for the hierarchy module. An enumeration records what started the module, and
 * two small nested helpers compare archive units by id. DocumentLevel wraps a HierarchyLevel and
 * forwards its properties to it, while DocumentLevels stores those wrappers in a dictionary whose
 * key is the level id. The remaining classes are NorneniaException subtypes that pass every
 * constructor argument straight to the base class.
 */
using System;
using workplace.plugin;
using workplace;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization;
using Nornenia;
using Nornenia.API;
using Nornenia.API.Loader;
using Nornenia.Common;
using Nornenia.Loader;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using inPoint.Common;
using inPoint.Fulltext;
using Nornenia.Archive.API;
using System.Xml.Serialization;


namespace HierarchyModule
{
	#region class HierarchyModule

    /// <summary>
    /// Summary description for HierarchyModule.
    /// </summary>
    public partial class HierarchyModule : MarshalByRefObject,IModuleModel
    {
        #region Enumerations

	    /// <summary>
	    /// The values count up from zero: NotSet 0, IIS 1, NorneniaLoader 2,
	    /// MailboxSynchronizationJob 3. Because inPointJobs is assigned MailboxSynchronizationJob,
	    /// it is also 3, and the next member, necLes, becomes 4.
	    /// </summary>
	    public enum ModuleInitializedBy
	    {
		    NotSet,
		    IIS,
            NorneniaLoader,
		    MailboxSynchronizationJob,
            /// <summary>
            /// This is an alias, not a separate value, so a switch statement cannot have case
            /// labels for both inPointJobs and MailboxSynchronizationJob.
            /// </summary>
            inPointJobs = MailboxSynchronizationJob,
            // Used when RelocationJobWorker starts the module itself; initialized like IIS.
            necLes
        }

	    #endregion

        private sealed partial class RepositoryArchiveFilter
        {
            /// <summary>
            /// Gives true only when the unit's Id equals the archiveUnitID of this class's
            /// Repository member.
            /// </summary>
            internal bool MatchesArchiveUnit(Nornenia.Archive.ArchiveInfo.UnitInfo unit)
            {
                return unit.Id == Repository.archiveUnitID;
            }
        }

        /// <summary>
        /// Compares archive units with a single stored target unit by their Id values.
        /// </summary>
        private sealed class UnitDuplicateMatcher
        {
            /// <summary>
            /// Assign this before calling MatchesUnitId, because that method reads TargetUnit.Id.
            /// </summary>
            public Nornenia.Archive.ArchiveInfo.UnitInfo TargetUnit;

            public UnitDuplicateMatcher()
            {
            }

            internal bool MatchesUnitId(Nornenia.Archive.ArchiveInfo.UnitInfo unit)
            {
                return unit.Id == TargetUnit.Id;
            }
        }
    }
	#endregion
}

namespace HierarchyModule
{
    #region class DocumentLevel
    /// <summary>
    /// Document Level class
    /// </summary>
    [Serializable]
    [DebuggerDisplay("levelName={HierarchyLevel.LevelName}, levelID={HierarchyLevel.LevelID}, repositoryName={HierarchyLevel.RepositoryName}")]
    public class DocumentLevel : IComponent
    {
        //Fields
        private HierarchyLevel hierarchyLevel;

        //Constructors

        public DocumentLevel(HierarchyLevel hierarchyLevel)
        {
            // Every property of this class reads and writes through this reference, so the wrapper
            // holds no level data of its own.
            this.hierarchyLevel = hierarchyLevel;
        }

        /// <summary>
        /// Leaves hierarchyLevel null, which gives XmlSerializer the parameterless constructor it
        /// requires. Attach a level through HierarchyLevel before reading any property.
        /// </summary>
        public DocumentLevel() { }

        /// <summary>
        /// XmlSerializer writes this property as an XML attribute. The getter has no null check,
        /// but the setter ignores the value while no level is attached.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string ComponentID
        {
            get { return hierarchyLevel.ComponentID; }
            set 
            {
                if (hierarchyLevel != null)
                {
                    hierarchyLevel.ComponentID = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as ComponentID: written as an XML attribute, and a set is dropped while
        /// hierarchyLevel is null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string InternalID
        {
            get { return hierarchyLevel.InternalID; }
            set 
            {
                if (hierarchyLevel != null)
                {
                    hierarchyLevel.InternalID = value;
                }
            }
        }

        /// <summary>
        /// Not written to XML. Unlike ComponentID, the setter has no null check and writes through
        /// to the level directly.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int ID
        {
            get { return hierarchyLevel.LevelID; }
            set { hierarchyLevel.LevelID = value; }
        }

        /// <summary>
        /// Also left out of XML serialization. Both the getter and setter go straight to the
        /// wrapped level.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DependentObjectList DependentObjects
        {
            get { return hierarchyLevel.DependentObjects; }
            set { hierarchyLevel.DependentObjects = value; }
        }

        #region IComponent members

        public bool RemoveDependency(IComponent component)
        {
            // Hands the call to the wrapped level, so the wrapper and the level share one
            // dependency list.
            return hierarchyLevel.RemoveDependency(component);
        }

        #endregion

        public HierarchyLevel HierarchyLevel
        {
            get
            {
                return hierarchyLevel;
            }
            set
            {
                hierarchyLevel = value;
            }
        }
    }
    #endregion

	#region class DocumentLevels
	/// <summary>
	///	Document Level list
	/// </summary>
	[Serializable()]	
	public class DocumentLevels : ComponentDictionary<DocumentLevel>, IComponentList
    {
		/// <summary>
		/// Deserializes an object
		/// </summary>
		/// <param name="info">Serialization info</param>
		/// <param name="context">Streaming context</param>
		public DocumentLevels(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public DocumentLevels() : base()
		{
		}

		
        /// <summary>
        /// Gets a value indicating whether the Dictionary instance contains a HierarchyLevel for the specified hierarchy level ID
        /// </summary>
        /// <param name="levelID">The hierarchy level id</param>
        /// <returns>true if fullName is an existing key in the Dictionary instance; otherwise, false</returns>
        public bool Contains(int levelID)
        {
            // Looks the level id up as a dictionary key. For example, Contains(5) is true only if
            // a level was stored under key 5.
            return base.ContainsKey(levelID);
        }

		/// <summary>
		/// Gets the first DocumentLevel object in the document levels that corresponds to a single archive level
		/// </summary>
		/// <returns>DocumentLevel object</returns>
		public DocumentLevel GetFirstLevel()
		{
			// Takes the first entry in the dictionary's enumeration order, so which level counts
			// as first depends on that order. An empty collection gives null.
			IDictionaryEnumerator enumerator = (IDictionaryEnumerator) GetEnumerator();
			if (!enumerator.MoveNext())
				return null;
			// Gives null as well if the first entry's value is not a DocumentLevel.
			return enumerator.Value as DocumentLevel;
		}

        public string Name
        {
            // Returns the runtime type's full name, so for this class it is
            // "HierarchyModule.DocumentLevels".
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// Returns a new, empty list on each call, whatever the collection contains.
        /// </summary>
        public List<IComponent> ExportableComponents()
        {
            List<IComponent> result = new List<IComponent>();

            return result;
        }

	}
	#endregion


}
namespace HierarchyModule {
    #region class InvalidDocStatusException
    /// <summary>
    /// The SerializationInfo constructor lets this exception be rebuilt after binary serialization.
    /// </summary>
    [Serializable()]
    public class InvalidDocStatusException : NorneniaException {
        public InvalidDocStatusException() : base()
        {
        }

        /// <summary>
        /// Both source and args go unchanged to NorneniaException, which builds the message from
        /// them.
        /// </summary>
        public InvalidDocStatusException(Object source, Object[] args) : base(source, args)
        {
        }

        public InvalidDocStatusException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }
    }
    #endregion

    #region class CheckedOutByAnotherUserException
    [Serializable()]
    public class CheckedOutByAnotherUserException : NorneniaException {
        public CheckedOutByAnotherUserException() : base()
        {
        }

        public CheckedOutByAnotherUserException(Object source, Object[] args) : base(source, args)
        {
        }

        public CheckedOutByAnotherUserException(SerializationInfo info, StreamingContext context) : base(info, context)
        { 
        }
    }
    #endregion

    /// <summary>
    /// Besides the source/args form, this class accepts a plain message or a message with an inner
    /// exception.
    /// </summary>
    [Serializable()]
    public class FulltextTriggerException : NorneniaException {
        public FulltextTriggerException() : base()
        {
        }

        public FulltextTriggerException(Object source, Object[] args) : base(source, args)
        {
        }

        public FulltextTriggerException(string msg) : base(msg)
        {
        }

        public FulltextTriggerException(string msg, Exception inner) : base(msg, inner)
        {
        }

        public FulltextTriggerException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Only message-based constructors exist here; there is no source/args or serialization
    /// constructor.
    /// </summary>
    public class HierarchyNotFoundException : NorneniaException {
        public HierarchyNotFoundException() { }

        public HierarchyNotFoundException(string message) : base(message) { }

        public HierarchyNotFoundException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Its constructors follow the same message-only pattern as HierarchyNotFoundException.
    /// </summary>
    public class HierarchyLevelNotFoundException : NorneniaException {
        public HierarchyLevelNotFoundException() { }

        public HierarchyLevelNotFoundException(string message) : base(message) { }

        public HierarchyLevelNotFoundException(string message, Exception inner) : base(message, inner) { }
    }
}
