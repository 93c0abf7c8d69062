using System;

namespace Nornenia.Archive.Jobs
{
    /// <summary>
    /// Marks a <see cref="Job"/> class with the name the job manager shows for it and the page of the
    /// manual that describes it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public partial class JobInfoAttribute : Attribute
    {
        public JobInfoAttribute(string name, string documentationLink = null, string description = null)
        {
            Name = name;
            DocumentationLink = documentationLink;
            Description = description;
        }

        /// <summary>Short form used as JobInfo(name, doc: "...").</summary>
        public JobInfoAttribute(string name, string doc)
            : this(name, doc, null)
        {
        }

        public string Name { get; }

        /// <summary>Manual page, relative to the documentation root (e.g. "management-jobs.html#...").</summary>
        public string DocumentationLink { get; }

        public string Description { get; }

        /// <summary>The attribute of a job class, or null when it has none.</summary>
        public static JobInfoAttribute Get(Type jobClass)
        {
            if (jobClass == null)
                throw new ArgumentNullException(nameof(jobClass));
            return (JobInfoAttribute)GetCustomAttribute(jobClass, typeof(JobInfoAttribute), false);
        }

        /// <summary>The display name of a job class: the attribute's name, else the class name.</summary>
        public static string GetDisplayName(Type jobClass)
        {
            var info = Get(jobClass);
            return string.IsNullOrEmpty(info?.Name) ? jobClass.Name : info.Name;
        }
    }
}
