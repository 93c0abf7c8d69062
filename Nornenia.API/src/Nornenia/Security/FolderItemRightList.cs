using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Nornenia.Security
{
    /// <summary>
    /// Folder rights held as one bit-flag value; every switch except Read also requires the Read
    /// bit, so clearing Read hides all other allowed rights without changing their bits.
    /// </summary>
    [DataContract]
    public class FolderItemRightList
    {
        private FolderRights rights;

        public FolderItemRightList() { }

        /// <summary>
        /// Casting -1 sets every bit, including bits with no named flag, so ToString may not list
        /// names for this value.
        /// </summary>
        public static FolderItemRightList AllAllowed => new FolderItemRightList { Rights = (FolderRights)(-1) };

        /// <summary>
        /// Zero means no flag is set, so every getter returns false.
        /// </summary>
        public static FolderItemRightList AllDenied => new FolderItemRightList { Rights = (FolderRights)0 };

        /// <summary>
        /// The enum itself is not serialized; the contract carries it as an int under the name
        /// "Rights".
        /// </summary>
        [IgnoreDataMember]
        public FolderRights Rights { get => rights; set => rights = value; }

        /// <summary>
        /// Any int round-trips unchanged, including -1 for all-allowed and bits no flag names.
        /// </summary>
        [DataMember(Name = nameof(Rights))]
        public int RightsAsInt { get => (int)Rights; set => Rights = (FolderRights)value; }

        private static FolderItemRightList CreateAllAllowed() => new FolderItemRightList { Rights = (FolderRights)(-1) };

        /// <summary>
        /// Setting true ORs the flag in and false masks it out; other bits are left as they are.
        /// </summary>
        private void SetFlag(FolderRights flag, bool allow)
        {
            if (allow) Rights |= flag; else Rights &= ~flag;
        }

        private void Accept() => Rights = (FolderRights)(-1);

        private void Deny() => Rights = (FolderRights)0;

        /// <summary>
        /// Dieses Recht gilt für modifizieren Folder/Dokument.
        /// </summary>
        public bool ModifyAllowed
        {
            // Read gates this getter, so the setter can store the bit while the getter still
            // reports false.
            get => Read && Rights.HasFlag(FolderRights.Modify);
            set => SetFlag(FolderRights.Modify, value);
        }

        /// <summary>
        /// Dieses Recht gilt für löschen von Folder/Dokument.
        /// </summary>
        public bool DeleteAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.Delete);
            set => SetFlag(FolderRights.Delete, value);
        }
        /// <summary>
        /// Dieses Recht gilt für erstellen von Ordner oder Register.
        /// </summary>
        public bool Create
        {
            get => Read && Rights.HasFlag(FolderRights.Create);
            set => SetFlag(FolderRights.Create, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Anzeigen von Folder/Document.
        /// </summary>
        public bool Read { get => Rights.HasFlag(FolderRights.Read); set => SetFlag(FolderRights.Read, value); }

        /// <summary>
        /// Dieses Recht gilt für verwaltungt von Rechte.
        /// </summary>
        public bool ChangePermission
        {
            get => Read && Rights.HasFlag(FolderRights.ChangePermission);
            set => SetFlag(FolderRights.ChangePermission, value);
        }
        /// <summary>
        /// Dieses Recht gilt für exportieren von Dokument aus Ordner.
        /// </summary>
        public bool ExportAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.Export);
            set => SetFlag(FolderRights.Export, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Format ändern im Ordner.
        /// </summary>
        public bool ChangeFormatAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.ChangeFormat);
            set => SetFlag(FolderRights.ChangeFormat, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Reminder eintragung im Ordner.
        /// </summary>
        public bool SetReminderAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.Reminder);
            set => SetFlag(FolderRights.Reminder, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Workflow eintragung im Ordner.
        /// </summary>
        public bool StartWorkflowAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.Workflow);
            set => SetFlag(FolderRights.Workflow, value);
        }
        /// <summary>
        /// Dieses Recht gilt für teilnehmen von Portal für Mitbearbeiten im Ordner.
        /// </summary>
        public bool ShareAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.Share);
            set => SetFlag(FolderRights.Share, value);
        }
        /// <summary>
        /// Dieses Recht gilt für erstellen von externe Benutzer.
        /// </summary>
        public bool CreateExternalUserAllowed
        {
            get => Read && Rights.HasFlag(FolderRights.CreateExternalUser);
            set => SetFlag(FolderRights.CreateExternalUser, value);
        }

        public override string ToString()
        {
            return Rights.ToString();
        }
    }
}
