/*
 * Pairs a group with a membership level, keyed by numeric id or by name; their typed Equals lets
 * List.Contains detect duplicates, and ADObject uses the name pair to record each inherited group
 * while walking memberOf.
 */
namespace Nornenia.ADSynchronization
{
    using System;

    public class GroupIdMemberLevelPair : IEquatable<GroupIdMemberLevelPair>
    {
        private int groupId;
        private int membershipLevel;

        public GroupIdMemberLevelPair()
        {
        }

        public int GroupId
        {
            get
            {
                return  this.groupId;
            }
            set
            {
                this.groupId = value;
            }
        }

        public int MembershipLevel
        {
            get
            {
                return  this.membershipLevel;
            }
            set
            {
                this.membershipLevel = value;
            }
        }

        public bool Equals(GroupIdMemberLevelPair other)
        {
            // Id and level must both match, so one group found at levels 2 and 3 counts as two
            // entries.
            return other != null && (this.GroupId == other.GroupId && this.MembershipLevel == other.MembershipLevel);
        }
    }

    public class GroupNameMemberLevelPair : IEquatable<GroupNameMemberLevelPair>
    {
        private string groupName;
        private int membeshipLevel;

        public GroupNameMemberLevelPair()
        {
        }

        public string GroupName
        {
            get
            {
                return  this.groupName;
            }
            set
            {
                this.groupName = value;
            }
        }

        public int MembeshipLevel
        {
            get
            {
                return  this.membeshipLevel;
            }
            set
            {
                this.membeshipLevel = value;
            }
        }

        public bool Equals(GroupNameMemberLevelPair other)
        {
            if (other == null)
            {
                return false;
            }
            // Level is ignored: a name seen at level 2 and again at level 3 is a duplicate, so
            // recursiveMemberOf keeps the first level reached; comparison is case-sensitive.
            return this.GroupName.Equals(other.GroupName);
        }
    }
}
