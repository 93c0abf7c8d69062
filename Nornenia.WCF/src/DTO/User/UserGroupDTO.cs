/*
 * Plain holder for a user group's id, display name and user type; unlike the search DTOs it has no
 * data contract attributes and no base DTO.
 */
using System;
using workplace.AccessControlCommon;

namespace Nornenia.WCF.DTO.User
{
    public class UserGroupDTO
    {
        private int _id;
        private string _displayName;
        private UserType _type;

        public UserGroupDTO()
        {
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string DisplayName
        {
            get { return _displayName; }
            set { _displayName = value; }
        }

        public UserType Type
        {
            get { return _type; }
            set { _type = value; }
        }
    }
}
