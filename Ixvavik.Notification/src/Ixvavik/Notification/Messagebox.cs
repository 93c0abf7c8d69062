/*
 * Recipient data contracts for the notification calls. Recipient carries an id, name, address and
 * address type, plus an optional recipient type and an integer external id. EmailRecipient is a
 * Recipient whose address type is fixed to SMTP. RecipientById names a recipient only by integer
 * id and type. Under DataContractSerializer only the [DataMember] properties are written, so a
 * property without that attribute would not travel. SendEmailsByIdAsHtml turns each RecipientById
 * into a full Recipient by looking up the user or group, and copies the looked-up id into
 * ExternalId.
 */
using System.Runtime.Serialization;

namespace Ixvavik.Notification
{
    #region Contract

    #region Recipient

    [DataContract]
    public partial class Recipient
    {
        #region fields

        string _id;
        string _name;
        string _address;
        AddressType _addressType;
        RecipientType _recType;
        /// <summary>
        /// Starts at 0, so a Recipient built with the parameterless or four-argument constructor
        /// reports 0 as its external id.
        /// </summary>
        int _externalId = 0;

        #endregion

        #region .ctors
        public Recipient()
        {
        }

        /// <summary>
        /// Leaves RecipientType at its enum default and ExternalId at 0.
        /// </summary>
        public Recipient(string id, string name, string address, AddressType addressType)
        {
            this.Id = id;
            this.Name = name;
            this.Address = address;
            this.AddressType = addressType;
        }

        /// <summary>
        /// Chains to the four-argument constructor first, so the four basic values are set before
        /// the recipient type and external id.
        /// </summary>
        public Recipient(string id, string name, string address, AddressType addressType, RecipientType recipientType, int externalId)
            : this(id, name, address, addressType)
        {
            ExternalId = externalId;
            this.RecipientType = recipientType;
        }
        #endregion

        #region properties

        [DataMember]
        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        [DataMember]
        public AddressType AddressType
        {
            get { return _addressType; }
            set { _addressType = value; }
        }

        [DataMember]
        public RecipientType RecipientType
        {
            get { return _recType; }
            set { _recType = value; }
        }

        [DataMember]
        public int ExternalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }

        #endregion
    }

    [DataContract]
    public class EmailRecipient : Recipient
    {
        public EmailRecipient()
        {
        }

        /// <summary>
        /// Always passes SMTP as the address type, but the setter stays public, so it can still be
        /// changed afterwards.
        /// </summary>
        public EmailRecipient(string id, string name, string address)
            : base(id, name, address, Ixvavik.Notification.AddressType.SMTP)
        {
        }
    }

    [DataContract]
    public class RecipientById
    {
        #region fields

        int _id;
        RecipientType _recType;

        #endregion

        #region .ctors
        public RecipientById()
        {
        }

        public RecipientById(int id, RecipientType recipientType)
        {
            this.Id = id;
            this.RecipientType = recipientType;
        }
        #endregion

        #region properties

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public RecipientType RecipientType
        {
            get { return _recType; }
            set { _recType = value; }
        }

        #endregion
    }
    #endregion

    #endregion
}
