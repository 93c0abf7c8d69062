namespace Ixvavik.Notification
{
    // Added for part 022 (NorneniaWCF.9.cs): a recipient reached by e-mail, the only address type.
    public partial class Recipient
    {
        public Recipient(string id, string name, string address)
            : this(id, name, address, AddressType.SMTP)
        {
        }
    }
}
