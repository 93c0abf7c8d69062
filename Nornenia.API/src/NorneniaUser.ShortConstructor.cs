namespace Nornenia.API
{
    // The short constructor (the user module's cached root check), without pool and down-level logon name.
    public partial class NorneniaUser
    {
        public NorneniaUser(int id, string name, string fullName, string emailAddress)
            : this(id, name, fullName, emailAddress, null, null)
        {
        }
    }
}
