/*
 * Carries a stored form record: its form and user IDs, form type, name, description, XML
 * definition and item URI. Each value sits in a private field behind a property marked DataMember,
 * so only the properties are exchanged through data-contract serialization.
 */
using Nornenia.API.Loader;
using System.Runtime.Serialization;
using System.Data.SqlClient;

namespace SearchBoxCommon
{
    [DataContract]
    public class BasicForm
    {
        private int __FormID;
        [DataMember]
        public int FormID
        {
            get { return __FormID; }
            set { __FormID = value; }
        }

        private int __UserID;
        [DataMember]
        public int UserID
        {
            get { return __UserID; }
            set { __UserID = value; }
        }

        private FormType2 __FormType;
        [DataMember]
        public FormType2 FormType
        {
            get { return __FormType; }
            set { __FormType = value; }
        }

        private string __Name;
        [DataMember]
        public string Name
        {
            get { return __Name; }
            set { __Name = value; }
        }
        
        private string __Description;
        [DataMember]
        public string Description
        {
            get { return __Description; }
            set { __Description = value; }
        }
        /// <summary>
        /// Holds the form's definition as raw XML text; nothing here parses or checks it.
        /// </summary>
        private string __XmlDefinition;
        [DataMember]
        public string XmlDefinition
        {
            get { return __XmlDefinition; }
            set { __XmlDefinition = value; }
        }

        private string __ItemUri;
        [DataMember]
        public string ItemUri
        {
            get { return __ItemUri; }
            set { __ItemUri = value; }
        }
    }
}
