/*
 * Holds an item's edit and delete flags, fixed once through the constructor.
 */
namespace Nornenia.Security
{
    public class ItemRights
    {
        public ItemRights(bool edit, bool delete)
        {
            this.Edit = edit;
            this.Delete = delete;
        }

        /// <summary>
        /// Leaves both flags false, the same as AllDenied.
        /// </summary>
        public ItemRights()
        {
        }

        public bool Edit { get; }

        public bool Delete { get; }

        /// <summary>
        /// Each access builds a new instance.
        /// </summary>
        public static ItemRights AllAllowed => FromBool(true);

        public static ItemRights AllDenied => FromBool(false);

        private static ItemRights FromBool(bool b) => new ItemRights(b, b);
    }
}
