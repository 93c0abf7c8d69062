/*
 * Gives UnitInfo value equality by Id alone, so two units with the same Id but a different Name or
 * Status compare equal.
 */
using System;

namespace Nornenia.Archive
{
    public partial struct ArchiveInfo
    {
        public partial struct UnitInfo : IEquatable<UnitInfo>
        {
            /// <summary>Two units are the same unit when their ids are equal (name and state are descriptive).</summary>
            public bool Equals(UnitInfo other)
            {
                return Id == other.Id;
            }

            public override bool Equals(object obj)
            {
                // Null, any other type, or a UnitInfo with another Id gives false.
                return obj is UnitInfo && Equals((UnitInfo)obj);
            }

            public override int GetHashCode()
            {
                // The hash uses only Id, which keeps it consistent with Equals for dictionary keys
                // and Distinct.
                return Id.GetHashCode();
            }

            public static bool operator ==(UnitInfo a, UnitInfo b)
            {
                return a.Equals(b);
            }

            public static bool operator !=(UnitInfo a, UnitInfo b)
            {
                return !a.Equals(b);
            }
        }
    }
}
