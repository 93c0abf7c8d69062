using System;
using System.Linq;

namespace Nornenia.Unify.Common
{
    public static partial class EnumAttributeExtensions
    {
        /// <summary>
        /// The attribute of type <typeparamref name="T"/> on the enum member <paramref name="value"/>,
        /// or null when the member has none (or the value is not a named member).
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum value) where T : Attribute
        {
            if (value == null)
                return null;
            var member = value.GetType().GetMember(value.ToString()).FirstOrDefault();
            if (member == null)
                return null;
            return member.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
