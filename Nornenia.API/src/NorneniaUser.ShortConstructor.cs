namespace Nornenia.API
{
    // Added for 028 (usermodule cached root check): the short constructor, without pool and down-level logon name.
    public partial class NorneniaUser
    {
        public NorneniaUser(int id, string name, string fullName, string emailAddress)
            : this(id, name, fullName, emailAddress, null, null)
        {
        }
    }
}
