using inPoint.Plugins.CommandAction.FolderTemplates;

namespace Nornenia.Unify.Common.Job
{
    /// <summary>
    /// A create-from-template request of the inPoint job queue (job type <see cref="ID"/>): its settings
    /// (queue row SETTINGS) and the JSON texts the worker writes into the row's resume (progress) and
    /// message (done).
    /// </summary>
    public partial class CreateFromTemplateJob
    {
        /// <summary>Job type of create-from-template requests in the queue.</summary>
        public const string ID = @"CreateFromTemplateJob";

        /// <summary>What to create: the template's folder tree under a name, for a creator.</summary>
        public partial class Settings
        {
            /// <summary>Name of the new top folder.</summary>
            public string FolderName { get; set; }

            /// <summary>The template's folder tree.</summary>
            public HierarchyElementRecursive Folder { get; set; }

            /// <summary>Employee id written as creator of the new folders.</summary>
            public int CreatorId { get; set; }

            /// <summary>Keep the template's attribute values and description on the new top folder.</summary>
            public bool IncludeAttributes { get; set; }

            /// <summary>Create the children directly in the target (no folder for the template root).</summary>
            public bool SkipRootFolder { get; set; }

            /// <summary>Leave out the template's rights and security rules.</summary>
            public bool SkipSecurity { get; set; }

            /// <summary>The settings from the queue row (UTF-16 JSON, as <see cref="ToBytes"/> writes them); null for none.</summary>
            public static Settings FromBytes(byte[] settings)
            {
                return SerializationHelper.FromUtf16JSON<Settings>(settings);
            }

            public byte[] ToBytes()
            {
                return SerializationHelper.ToUtf16JSON(this);
            }
        }

        /// <summary>Progress report (queue row resume).</summary>
        public partial class ProgressMessage
        {
            public string Message { get; set; }

            /// <summary>Percent done.</summary>
            public int Progress { get; set; }

            public string ToJSON()
            {
                return SerializationHelper.ToJSON(this);
            }
        }

        /// <summary>Result (queue row message): the new folder's item URI, or the fault.</summary>
        public partial class DoneMessage
        {
            public string Message { get; set; }

            public inPointFault Fault { get; set; }

            public string NewItemUri { get; set; }

            public string ToJSON()
            {
                return SerializationHelper.ToJSON(this);
            }
        }
    }
}
