using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace Nornenia.Security
{
    /// <summary>
    /// Document rights as one bit-flag value; most switches need both View and Read, while
    /// ViewContents, ViewPdf, ViewTiff, OcrAllowed and Read stand alone.
    /// </summary>
    [DataContract]
    public class DocumentRightList
    {
        private DocumentRights rights;

        public DocumentRightList() { }

        /// <summary>
        /// -1 sets every bit, so View and Read are both true and every getter returns true.
        /// </summary>
        public static DocumentRightList AllAllowed => new DocumentRightList { Rights = (DocumentRights)(-1) };

        public static DocumentRightList AllDenied => new DocumentRightList { Rights = (DocumentRights)0 };

        [IgnoreDataMember]
        public DocumentRights Rights { get => rights; set => rights = value; }

        /// <summary>
        /// Serialized as an int named "Rights" so the contract keeps the raw bits, including
        /// unnamed ones.
        /// </summary>
        [DataMember(Name = nameof(Rights))]
        public int RightsAsInt { get => (int)Rights; set => Rights = (DocumentRights)value; }

        private static DocumentRightList CreateAllAllowed() => new DocumentRightList { Rights = (DocumentRights)(-1) };

        private void SetFlag(DocumentRights flag, bool allow)
        {
            if (allow) Rights |= flag; else Rights &= ~flag;
        }

        private void Accept() => Rights = (DocumentRights)(-1);

        private void Deny() => Rights = (DocumentRights)0;

        /// <summary>
        /// True when any of bits 64, 256, 512 or 1024 is set; for example 256 alone gives View
        /// true, 128 alone gives false. Read-only, so it can only be changed through the underlying
        /// flags.
        /// </summary>
        public bool View { get => (((int)this.Rights) & (64 | 256 | 512 | 1024)) != 0; }

        /// <summary>
        /// Dieses Recht gilt für Inhaltsanzeige des Dokumentes.
        /// und schließt im Zusammenhang den Download von Dokumenten ein.
        /// (im Web sind diese aber nicht zu trennen)
        /// </summary>
        public bool ViewContents { get => Rights.HasFlag(DocumentRights.ViewContents); set => SetFlag(DocumentRights.ViewContents, value); }

        /// <summary>
        /// Dieses Recht gilt für Anzeige PDF-Anzeige (Erzeugung PDF des Dokumentes zur Betrachtung als PDF im Web).
        /// </summary>
        public bool ViewPdf { get => Rights.HasFlag(DocumentRights.ViewPdf); set => SetFlag(DocumentRights.ViewPdf, value); }

        /// <summary>
        /// Dieses Recht gilt für modifizieren von Indexfelder im Dokument.
        /// </summary>
        public bool ModifyAllowed
        {
            // Needs View, Read and Modify together; with only Read and Modify set, this still
            // returns false.
            get => View && Read && Rights.HasFlag(DocumentRights.Modify);
            set => SetFlag(DocumentRights.Modify, value);
        }
        /// <summary> 
        /// Dieses Recht gilt für löschen PDF-Anhang.
        /// </summary>
        public bool DeleteContentsAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.DeleteContents);
            set => SetFlag(DocumentRights.DeleteContents, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Drucken von Dokument. 
        /// </summary>
        public bool PrintAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.Print);
            set => SetFlag(DocumentRights.Print, value);
        }
        /// <summary>
        /// Dieses Recht gilt für Speicher von Dokument. 
        /// </summary>
        public bool SaveIsAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.Edit);
            set => SetFlag(DocumentRights.Edit, value);
        }

        /// <summary>
        /// Dieses Recht gilt für Tiff-Anzeige (Erzeugung TIF des Dokumentes zur Betrachtung als PDF im Web).
        /// </summary>
        public bool ViewTiff { get => Rights.HasFlag(DocumentRights.ViewTiff); set => SetFlag(DocumentRights.ViewTiff, value); }
        /// <summary>
        /// Dieses Recht gilt für Textsuche(Abfrage von Text) eines Dokument.
        /// </summary>
        public bool OcrAllowed { get => Rights.HasFlag(DocumentRights.Ocr); set => SetFlag(DocumentRights.Ocr, value); }


        /// <summary>
        /// Dieses Recht gilt für Anzeige Anmerkung. 
        /// </summary>
        public bool ViewAnnotation
        {
            get => View && Read && Rights.HasFlag(DocumentRights.ViewAnnotation);
            set => SetFlag(DocumentRights.ViewAnnotation, value);
        }

        /// <summary>
        /// Dieses Recht gilt für speichern von Anmerkung.
        /// </summary>
        public bool ModifyAnnotation
        {
            get => View && Read && Rights.HasFlag(DocumentRights.ModifyAnnotation);
            set => SetFlag(DocumentRights.ModifyAnnotation, value);
        }
        /// <summary> 
        /// Dieses Recht gilt für senden von Dokument im email. 
        /// </summary>
        public bool SendByEmailIsAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.SendByEmail);
            set => SetFlag(DocumentRights.SendByEmail, value);
        }

        /// <summary>
        /// Dieses Recht gilt für erstellen von Dokument.
        /// </summary>
        public bool Create { get => View && Read && Rights.HasFlag(DocumentRights.Create); set => SetFlag(DocumentRights.Create, value); }
        /// <summary>
        /// Dieses Recht gilt für Lesen/Anzeigen.
        /// </summary>
        public bool Read { get => Rights.HasFlag(DocumentRights.Read); set => SetFlag(DocumentRights.Read, value); }

        /// <summary>
        /// Dieses Recht gilt für verwaltungt von Rechte.
        /// </summary>
        public bool ChangePermission
        {
            get => View && Read && Rights.HasFlag(DocumentRights.ChangePermission);
            set => SetFlag(DocumentRights.ChangePermission, value);
        }
        /// <summary>
        /// Dieses Recht gilt für kopieren von Dokument. 
        /// </summary>
        public bool CopyIsAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.Copy);
            set => SetFlag(DocumentRights.Copy, value);
        }
        /// <summary>
        /// Dieses Recht gilt für ausschneiden von Dokument. 
        /// </summary>
        public bool CutIsAllowed
        {
            get => View && Read && Rights.HasFlag(DocumentRights.Cut);
            set => SetFlag(DocumentRights.Cut, value);
        }
        /// <summary>
        /// Dieses Recht gilt für eintragen Workflow im Dokument.
        /// </summary>
        public bool StartWorkflow { get => View && Read && Rights.HasFlag(DocumentRights.Workflow); set => SetFlag(DocumentRights.Workflow, value); }
        /// <summary>
        /// Dieses Recht gilt für eintragen Reminder im Dokument.
        /// </summary>
        public bool SetReminder { get => View && Read && Rights.HasFlag(DocumentRights.Reminder); set => SetFlag(DocumentRights.Reminder, value); }
        /// <summary>
        /// Dieses Recht gilt für teilnehmen von Portal für Mitbearbeiten im Dokument.
        /// </summary>
        public bool Share { get => View && Read && Rights.HasFlag(DocumentRights.Share); set => SetFlag(DocumentRights.Share, value); }

        public override string ToString()
        {
            return Rights.ToString();
        }
    }
}
