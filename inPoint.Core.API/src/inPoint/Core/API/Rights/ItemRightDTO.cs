/*
 * Converts between an ItemRight, whose Rights is one flags value, and a DTO that lists each set
 * right separately. The mapping constructor splits the flags into list entries, and GetItemRight
 * ORs the list back into a single value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nornenia.Unify.Common;

namespace inPoint.Core.API.Rights
{
    public class ItemRightDTO
    {
        public ItemRightDTO()
        {
            Rights = new List<ItemAllowedRights>();
        }

        public ItemRightDTO(ItemRight itemRight)
        {
            UserId = itemRight.UserId;
            GroupId = itemRight.GroupId;
            Rights = new List<ItemAllowedRights>();
            foreach (ItemAllowedRights rightAvailable in Enum.GetValues(typeof(ItemAllowedRights)).Cast<ItemAllowedRights>())
            {
                // HasFlag(None) is true for any value, so skipping it keeps None out of the list.
                if (rightAvailable == ItemAllowedRights.None)
                    continue;

                if (itemRight.Rights.HasFlag(rightAvailable))
                    Rights.Add(rightAvailable);
            }
        }


        public int UserId { get; set; }
        public int GroupId { get; set; }

        public List<ItemAllowedRights> Rights { get; set; }

        public ItemRight GetItemRight()
        {
            var result = new ItemRight()
            {
                UserId = UserId,
                GroupId = GroupId
            };

            foreach (var itemRight in Rights)
            {
                // Because this is a bitwise OR, duplicate entries in the list change nothing.
                result.Rights |= itemRight;
            }

            return result;
        }
    }
}
