/*
 * Checks a user's credentials against a Windows domain through the impersonation helper and
 * returns the outcome as a LoginResult.
 */
using System;
using System.Security.Principal;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;


using Nornenia.ActiveDirectory;
using Nornenia.Security;



namespace workplace.server.usermodule 
{
    public class ActiveDirectory 
    {
        private Manager manager;
        
        public ActiveDirectory(Manager manager)
        {
            this.manager = manager;
        }
        
        /// <summary>
        /// A null or empty user name throws ArgumentException before any check. Otherwise, success
        /// returns Ok with the name reported by TryAuthenticate, and failure returns Failed with no
        /// name.
        /// </summary>
        public LoginResult authenticate(String user, String password, String domain)
        {
            if (String.IsNullOrEmpty(user))
                throw new System.ArgumentException("user is empty");
            String name;
            if(Nornenia.Security.Impersonation.TryAuthenticate(user, domain, password, out name))
                return new LoginResult(LoginResult.Value.Ok, name);
            return new LoginResult(LoginResult.Value.Failed);
        }
    }

}
