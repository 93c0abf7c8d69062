namespace Nornenia.API
{
  using System;
  using System.Linq;
  using System.Runtime.CompilerServices;

  using log4net;

  using Nornenia.Archive;
  using Nornenia.Unify.Common;

  /// <summary>
  /// Class containing Utils to link to relocate.
  /// </summary>
  public abstract class LinkUtil
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(LinkUtil));

    /// <summary>
    /// Gets or sets the method returning the Parent of the link <see cref="ItemURI"/>.
    /// </summary>
    /// <value>
    /// The parent.<see cref="ItemURI"/>
    /// </value>
    public Func<ItemURI> Parent { get; protected set; }
    /// <summary>
    /// Gets or sets the method returning the Link <see cref="ItemURI"/>.
    /// </summary>
    /// <value>
    /// The link.<see cref="ItemURI"/>
    /// </value>
    public Func<ItemURI> Link { get; protected set; }

    /// <summary>
    /// Creates a link if target needed to parent folder.
    /// </summary>
    /// <param name="parentFolder">The parent folder <see cref="ItemURI"/>.</param>
    /// <param name="target">The target <see cref="ItemURI"/>.</param>
    /// <param name="linkId">The link id.</param>
    /// <returns>1.DocumentLinkUtil if The target are a document.
    /// <para>2. FolderLinkUtil if The target are a folder.</para></returns>
    static public LinkUtil CreateIfNeeded(ItemURI parentFolder, ItemURI target, int linkId = 0)
    {
      // A target with an Eid is a document, anything else is treated as a folder.
      if (target.HasEid)
        return DocumentLinkUtil.Create(parentFolder, target, linkId);
      else
        return FolderLinkUtil.Create(parentFolder, target, linkId);
    }

    /// <summary>
    /// Relocate a child folder or link from parentFolder to parentFolderOrLink. 
    /// </summary>
    /// <param name="parentUriOrLink">The parent folder or link which contains the childFolder or Link.</param>
    /// <param name="childUriOrLink">The child folder or link.</param>
    /// <returns>
    /// the new ItemURI.
    /// </returns>
    static public ItemURI RelocateChilds(ItemURI parentUriOrLink, ItemURI childUriOrLink)
    {
      if (parentUriOrLink == null) throw new ArgumentNullException("parentURI");
      if (childUriOrLink == null) throw new ArgumentNullException("childURI");
      // The parent must be a folder; a document Eid on it is rejected before any conversion.
      if (parentUriOrLink.Eid != null)
        throw new ArgumentException($"{parentUriOrLink} must be a folder (eg. must not have eid for a document)!", "parentURI");

      var parentU = new ItemUriUtil(parentUriOrLink);
      var childU = new ItemUriUtil(childUriOrLink);
      // The result is built on a clone so the caller's parent URI is not changed.
      var retVal = parentUriOrLink.Clone();

      if (childUriOrLink.Eid != null)//means doc link
      {
        // A child that is itself a link must point under the same original folder as the parent,
        // otherwise testItemUrisAreShortcute throws.
        if (childUriOrLink.IsLinkItselve)
        {
          testItemUrisAreShortcute(parentU, childU);

          // Only one of Eid or EidLink is carried over, preferring the link id when the child has
          // one.
          if (childUriOrLink.EidLink == null)
            retVal.Eid = childUriOrLink.Eid;
          else
            retVal.EidLink = childUriOrLink.EidLink;
        }
        else //doc included in folder which is a new link
        {
          var cUri = new ItemURI(childU.ItemUri()) { Eid = null };
          // If the document already sits directly in this folder, the child is returned unchanged.
          if (parentUriOrLink == cUri) return childUriOrLink;
          if (childUriOrLink.HasLink)
            throw new NotImplementedException("it is not alllowed to link a document twice, use the original link instead: ");
          retVal.Eid = childUriOrLink.Eid;
        }
        return retVal;
      }
      else //folder included
      {
        if (childUriOrLink.IsLinkItselve)
        {
          // A folder link is attached as one more hierarchy level below the parent.
          retVal.Hierarchy.Levels.Add(childUriOrLink.Level);
          return retVal;
        }

        // A plain folder must be exactly one level below the parent's original folder; deeper or
        // unrelated folders throw.
        testOrigUritoLinkUriAreChildAndHaveNextLevel(parentU, childU);
        retVal.AddItem(childUriOrLink.Level.LevelId, childUriOrLink.FirstPrimaryKeyAsString);
        return retVal;
      }
    }

    /// <summary>
    /// Get for the targetItem a quicklink and relocate it to the folder itemURIorLink.
    /// </summary>
    /// <param name="itemURIorLink">The item URI or link. If the uri targetItem is null take it as link and relocate.</param>
    /// <param name="originalItemURI">The original item URI is the base of the new create link.</param>     
    /// <param name="childItem">The child item.</param>
    /// <param name="linkId">The link id.</param>
    /// <returns>the relocated Link or xri if itemURIorLink was not a Link.</returns>
    [Obsolete("not used anymore")]
    static public string LinkAndRelocate(ItemURI itemURIorLink, ItemURI originalItemURI, ItemURI childItem, int linkId)
    {
      var _link = CreateIfNeeded(originalItemURI, new ItemURI(childItem), linkId).Link.Invoke();
      return RelocateChilds(itemURIorLink, _link);
    }

    /// <summary>
    /// Relocate the Shortcut to the parent folder. 
    /// </summary>
    /// <param name="parent">The parent <see cref="ItemUriUtil"/> helper.</param>
    /// <param name="shortcut">The shortcut <see cref="ItemLink"/>.</param>
    /// <returns>the relocated shortcut link as xri string.</returns>
    static public string RelocateShortcut(ItemUriUtil parent, ItemLink shortcut)
    {
      // The parent's original URI must equal the shortcut target, otherwise the shortcut belongs
      // elsewhere and an exception is thrown.
      if (parent.OriginalItemURI() != shortcut.Target)
        throw new InvalidOperationException($"can not relocate {shortcut} to {parent.ItemURI()}");

      //no need to include the "target" to the link. target is already on the right place.
      //example: abc/#1/#2/#3 that where #3 is a shortcut to #4 is enough!
      if (parent.ItemURI().HasLink)
      {
        var retVal = (string)new ItemURI(parent.ItemURI())
        {
          Hierarchy = { Levels = { new ItemURI(shortcut.LinkItemUri).Level } }
        };
        return retVal;
      }
      return shortcut.LinkItemUri;
    }

    /// <summary>
    /// Tests the item uris are shortcuts to the same object.
    /// If they are not throw an exception.
    /// </summary>
    /// <param name="uriOrLink">The uri or link.</param>
    /// <param name="other">The other.</param>
    /// <exception cref="InvalidOperationException"> if they are not shortcut to the same object</exception>
    static void testItemUrisAreShortcute(ItemUriUtil uriOrLink, ItemUriUtil other)
    {
      // Eid and EidLink are cleared so only the folder part of the child is compared.
      var childWithoutEid = new ItemURI(other.ItemURI()) { Eid = null, EidLink = null };

      childWithoutEid = new ItemUriUtil(childWithoutEid).OriginalItemURI();
      if (uriOrLink.OriginalItemURI() != childWithoutEid)
        throw new InvalidOperationException($"can not relocate {uriOrLink.ItemURI()} to {other.ItemURI()}");
    }

    static void testOrigUritoLinkUriAreChildAndHaveNextLevel(ItemUriUtil uriOrLink, ItemUriUtil other)
    {
      var uri = uriOrLink.OriginalItemURI();
      var otheruri = other.OriginalItemURI();
      if (!uri.IsChild(otheruri))
        throw new InvalidOperationException($"can not relocate {uriOrLink.ItemURI()} to {other.ItemURI()} - one of them is not a child of the other");
      // The original hierarchy depths must differ by exactly one, e.g. a parent at level 2 only
      // accepts a child at level 3.
      if (uri.RealHierarchyLevelCount + 1 != otheruri.RealHierarchyLevelCount)
        throw new InvalidOperationException($"can not relocate {uriOrLink.ItemURI()} to {other.ItemURI()} - one of them is not the next level");
    }

    /// <summary>
    /// Is link needed?  If part without Eid of target <see cref="ItemURI"/> are physically no direct child parentFolder 
    /// else false is returned .
    /// 
    /// target (E|<see cref="Nornenia.NorneniaObject.Definition.Level1"/>=Fr&gt;/<see cref="Nornenia.NorneniaObject.Definition.Level2"/>=Beleg/<see cref="Nornenia.NorneniaObject.Definition.Level3"/>=2016#036) and
    /// parentFolder (E|<see cref="Nornenia.NorneniaObject.Definition.Level1"/>=Fr&gt;/<see cref="Nornenia.NorneniaObject.Definition.Level2"/>=Belegewwwwwww) to be linked or not.
    /// The method check is target physically unter parent folder.
    /// This first check a string comparison. They are only equal or linked if the target URL
    /// comes from a(else) another Level1 folder starts with parent folder with one or more levels.
    /// A strong hierarchy is then not essential, since different levels structures are to be linked.
    /// </summary>
    /// <param name="parentFolder">The parent <see cref="ItemURI"/> folder.</param>
    /// <param name="target">The target <see cref="ItemURI"/>.</param>
    /// <returns> false if physical childs, true if shortcut needed</returns>
    static protected bool isLinkNeeded(ItemURI parentFolder, ItemURI target)
    {
      // A plain string prefix test on the URI text: a target whose text starts with the parent's
      // needs no link. A null target or parent makes the result true.
      return !(target?.ToString().StartsWith(parentFolder?.ToString()) == true);
    }
    static protected Q logArgError<Q>(Func<Q> func, [CallerMemberName] string methodName = "")
    {
      try
      {
        // ArgumentException from the wrapped call is logged and rethrown as a hierarchy workflow
        // error naming the calling method; other exceptions pass through unchanged.
        return func(); ;
      }
      catch (ArgumentException aa)
      {
        log.Exception(aa);
        throw new inPointException(inPointStatus.WorkFlow_Not_Valid_With_Object_Hierarchy, aa.Message, aa.Message, aa, methodName);
      }
    }
  }
}
