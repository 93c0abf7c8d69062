using System;
using Nornenia.Archive.API;

namespace workplace.server.docdeskmodule
{
    // The kind of a user's element link, as the Unify service compares it:
    // either with the linked item's type number (c.Type == (int)eLinkType.Element) or with a kind name
    // (c.Type == "Path": a link to a folder path).
    public partial class ElementLink
    {
        public ElementLinkKind Type
        {
            get { return new ElementLinkKind(LinkItemType, LinkType); }
        }
    }

    /// <summary>The kind of an <see cref="ElementLink"/>: its item type, comparable with a number or a name.</summary>
    public struct ElementLinkKind : IEquatable<ElementLinkKind>
    {
        public const string Path = "Path";

        public ElementLinkKind(LinkItemType itemType, LinkType linkType)
        {
            ItemType = itemType;
            LinkType = linkType;
        }

        public LinkItemType ItemType { get; }

        public LinkType LinkType { get; }

        /// <summary>
        /// True when the kind has the name: "Path" for links to folders (hierarchy levels, folders), else
        /// the name of the item type or of the link type (ignoring case).
        /// </summary>
        public bool Is(string name)
        {
            if (string.IsNullOrEmpty(name))
                return false;
            if (string.Equals(name, Path, StringComparison.OrdinalIgnoreCase))
                return ItemType == LinkItemType.HierarchyLevel || ItemType == LinkItemType.Folder;
            LinkItemType itemType;
            if (Enum.TryParse(name, true, out itemType) && itemType == ItemType)
                return true;
            LinkType linkType;
            return Enum.TryParse(name, true, out linkType) && linkType == LinkType;
        }

        public static bool operator ==(ElementLinkKind kind, int itemType) => (int)kind.ItemType == itemType;
        public static bool operator !=(ElementLinkKind kind, int itemType) => !(kind == itemType);
        public static bool operator ==(ElementLinkKind kind, string name) => kind.Is(name);
        public static bool operator !=(ElementLinkKind kind, string name) => !kind.Is(name);

        public bool Equals(ElementLinkKind other) => other.ItemType == ItemType && other.LinkType == LinkType;
        public override bool Equals(object obj) => obj is ElementLinkKind && Equals((ElementLinkKind)obj);
        public override int GetHashCode() => ((int)ItemType * 397) ^ (int)LinkType;
        public override string ToString() => ItemType.ToString();
    }
}
