namespace Ixvavik.Notification
{
    // A recipient reached by e-mail, the only address type (NorneniaWCF builds these).
    public partial class Recipient
    {
        public Recipient(string id, string name, string address)
            : this(id, name, address, AddressType.SMTP)
        {
        }
    }
}
