/*
 * Represents named document values, optionally captioned, and copies them into a document's user
 * properties. DocumentProperty turns a "Stage" value into a DocumentStatus as it is stored.
 * AssignTo maps null, DBNull and empty text to DBNull and converts everything else to the target
 * property's type. Collection is a list of these with lookup by name, a text dump, and an AssignTo
 * that applies each item in list order. Its all flag is set by the All factory.
 */
using System;
using log4net;
using System.Collections.Generic;
using System.Xml.Serialization;
using Nornenia;
using Nornenia.Archive;
using System.Runtime.Serialization;

namespace wpcommon
{
    [Serializable]
    public class DocProperty
    {
        protected string name;
        protected string caption;
        protected object value;

        public DocProperty(string name, object value, string caption)
        {
            this.name = name;
            this.value = value;
            this.caption = caption;

        }

        public DocProperty()
        {
        }

        /// <summary>
        /// The setters ignore assigned values, so name, caption and value change only through
        /// constructors or derived classes via the protected fields.
        /// </summary>
        public string Name
        {
            get { return name; }
            set {}
        }
        public string Caption
        {
            get { return caption; }
            set {}
        }
        public object Value
        {
            get { return value; }
            set {}
        }
    }

    [Serializable]
    [DataContract]
    public class DocumentProperty:DocProperty
    {
        public DocumentProperty(string name, object value)
        {
            this.name = name;
            SetValue(value);
        }
        /// <summary>
        /// name is set before SetValue because SetValue checks it to decide on the Stage
        /// conversion.
        /// </summary>
        public DocumentProperty(string name, object value, string caption)
        {
            this.name = name;
            SetValue(value);
            this.caption = caption;
        }
        public DocumentProperty(string name)
            : this(name, null)
        {
        }
        /// <summary>
        /// Chains to (null, null), leaving name and value null.
        /// </summary>
        public DocumentProperty()
            : this(null)
        {
        }

        [XmlIgnore]
        static readonly ILog logger = LogManager.GetLogger(typeof(DocumentProperty));

        /// <summary>
        /// For "Stage", the value is converted to decimal and truncated toward zero before the enum
        /// cast, e.g. 2.7 or "2" becomes (DocumentStatus)2. Text that is not a number makes
        /// Convert.ToDecimal throw.
        /// </summary>
        public void SetValue(object value)
        {
            this.value = value;
            if (name == "Stage")
            {
                if(value != null)
                {
                    decimal valueDecimal = System.Convert.ToDecimal(this.value);
                    int nValue = (int)valueDecimal;
                    this.value = (DocumentStatus)nValue;
                }
            }
        }

        public override string ToString()
        {
            return name + "=" + value;
        }

        public void AssignTo(IDocument document, bool throwIfNotExists)
        {
            AssignTo(document, name, value, throwIfNotExists);
        }


        public static void AssignTo(IDocument document, string name, Object value, bool throwIfNotExists)
        {
            IDescValue userProp;
            // With throwIfNotExists, the indexer is used directly, so a missing name surfaces as
            // whatever that lookup raises. Otherwise a missing prop is logged as a warning and
            // skipped.
            if (throwIfNotExists == true)
            {
                userProp = document.UserProps[name];
            }
            else
            {
                if (!document.UserProps.TryGetValue(name, out userProp))
                {
                    logger.Warn("User prop not found, data will not be added to the document: " + name);
                    return;
                }
            }

            if ((value == System.DBNull.Value) || (value == null))
            {
                userProp.Value = System.DBNull.Value;
                return;
            }

            // Any value whose text is empty is stored as DBNull rather than converted.
            if (value.ToString() == "")
            {
                userProp.Value = System.DBNull.Value;
                return;
            }
           
            // Other values are converted to the prop's type, e.g. "42" for an Int32 prop becomes
            // 42. Values that cannot be converted make ChangeType throw.
            userProp.Value = Convert.ChangeType(value, userProp.Type);
        }
        public class Collection : List<DocumentProperty>
        {
            public bool all;

            /// <summary>
            /// Each read returns a new, empty collection with all set.
            /// </summary>
            public static Collection All
            {
                get {
                    Collection p = new Collection();
                    p.all=true;
                    return p;
                }
            }

            public Collection()
            {
            }

            public DocumentProperty AddProperty(string name)
            {
                DocumentProperty newDocProp = new DocumentProperty(name, null);
                this.Add(newDocProp);
                return newDocProp;

            }

            /// <summary>
            /// Throws NullReferenceException when no property has that name or when its value is
            /// null.
            /// </summary>
            public String GetStringValue(string name)
            {
                return GetValue(name).ToString();
            }
            
            /// <summary>
            /// Linear search that returns the first match's value, or null when none matches.
            /// </summary>
            public Object GetValue(string name)
            {
                foreach(DocumentProperty docProp in this)
                {
                    if (docProp.Name == name)
                        return docProp.Value;
                }
                return null;
            }

            /// <summary>
            /// A property that exists but holds null counts as not contained.
            /// </summary>
            public bool Contains(string name)
            {
                return (this.GetValue(name) != null);
            }

            /// <summary>
            /// Every entry ends with a comma, e.g. a=1 and b=2 give "a=1,b=2,", and an empty
            /// collection gives "".
            /// </summary>
            public override string ToString()
            {
                string s = "";

                foreach(DocumentProperty docProp in this)
                {
                    s += docProp.Name + "=" + docProp.Value  + ",";
                }
                return s;
            }

            public void AssignTo(IDocument document, bool throwIfUserPropNotExists)
            {
                foreach (var item in this)
                {
                    item.AssignTo(document, throwIfUserPropNotExists);
                }
            }
        }


    }
}
