// Stand-in for the archive server (stubs/ArchiveServer): one content (file) of a document.
using System;
using System.Collections.Generic;
using Nornenia.Archive;

namespace Nornenia.ArchiveServer.Stub
{
    public partial class StubContent : IContent
    {
        private readonly StubFileInfo file = new StubFileInfo();
        private readonly FieldDictionary userProps = new FieldDictionary();
        private readonly List<IExtension> extensions = new List<IExtension>();
        private int coldformFile;
        private string ocrReference;
        private int order;
        private EFormType eformType;
        private ConRetrieveActions action;
        private string actionParam;
        private ContentType contentType;
        private bool fieldsChanged;

        public string ConId { get; internal set; }

        public INorneniaFileInfo File
        {
            get { return file; }
        }

        internal StubFileInfo StubFile
        {
            get { return file; }
        }

        /// <summary>Version of the content's file within the document; it grows when the file is replaced.</summary>
        internal int ConVersion { get; set; }

        public string Creator { get; internal set; }

        public DateTime CreationDate { get; internal set; }

        public int Version
        {
            get { return ConVersion; }
        }

        public DateTime LastModifiedDate { get; internal set; }

        public string LastModifiedUser { get; internal set; }

        public string LastModifiedMachine { get; internal set; }

        public int? CreatorId { get; internal set; }

        public int? LastModifiedId { get; internal set; }

        public int ExtensionCount
        {
            get { return extensions.Count; }
        }

        public int ColdformFile
        {
            get { return coldformFile; }
            set { coldformFile = value; fieldsChanged = true; }
        }

        public string OcrReference
        {
            get { return ocrReference; }
            set { ocrReference = value; fieldsChanged = true; }
        }

        public bool Changed
        {
            get { return fieldsChanged || file.Changed; }
        }

        public int Order
        {
            get { return order; }
            set { order = value; fieldsChanged = true; }
        }

        public EFormType EformType
        {
            get { return eformType; }
            set { eformType = value; fieldsChanged = true; }
        }

        public ConRetrieveActions Action
        {
            get { return action; }
            set { action = value; fieldsChanged = true; }
        }

        public string ActionParam
        {
            get { return actionParam; }
            set { actionParam = value; fieldsChanged = true; }
        }

        public ContentType ContentType
        {
            get { return contentType; }
            set { contentType = value; fieldsChanged = true; }
        }

        public IDictionary<string, IDescValue> UserProps
        {
            get { return userProps; }
        }

        internal FieldDictionary Fields
        {
            get { return userProps; }
        }

        public IList<IExtension> Extensions
        {
            get { return extensions; }
        }

        /// <summary>Sets the stored state read from the server; the content then counts as unchanged.</summary>
        internal void MarkStored()
        {
            fieldsChanged = false;
        }
    }
}
