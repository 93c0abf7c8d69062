/*
 * Builds link descriptors that pair a document with a parent folder, exposing the document, the
 * parent and the address to use as deferred getters that callers invoke. Every factory goes
 * through the private constructor, which rejects a null parent and reports a parent carrying an
 * Eid or an EidLink. When isLinkNeeded reports true for the pair, Link builds a new folder URI
 * carrying a LinkDocEntry for the document. Otherwise Link returns the document URI.
 */
using System;
using Nornenia.Unify.Common;

namespace Nornenia.API
{
    public class DocumentLinkUtil : LinkUtil
    {
        /// <summary>
        /// Held as a closure over the constructor argument, so callers read it by invoking
        /// Document().
        /// </summary>
        readonly Func<ItemURI> _Document;
        public Func<ItemURI> Document { get { return _Document; } }

        DocumentLinkUtil(ItemURI documentItemUri, ItemURI parentItemUri, Func<ItemURI> link)
        {
            if (parentItemUri == null) throw new ArgumentNullException(nameof(parentItemUri));
            // A parent with an Eid or EidLink counts as a link rather than a folder. The throwing
            // callback and the message go to logArgError, whose handling decides whether
            // construction goes on.
            if (parentItemUri.HasEid || parentItemUri.EidLink != null) logArgError<int>(
                () => { throw new ArgumentException($"A link uri cannot be a parent folder: {parentItemUri}", nameof(parentItemUri)); },
                "Link should be a target");
            _Document = () => documentItemUri;
            Parent = () => parentItemUri;
            Link = link;
        }

        public static DocumentLinkUtil Create(ItemURI parentFolder, ItemURI document, int linkId = 0)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            // The target must have an Eid and must not itself be a link.
            if (document.IsLinkItselve || !document.HasEid)
                logArgError<int>(
                    () => { throw new ArgumentException($"A link can only link to an existing document: {document}", nameof(document)); },
                    "Link target should be an existing document, the link cannot be created yet!"
                    );

            // This path is also wrapped in logArgError. Its factory closes over linkId, so each
            // call of Link builds a new ItemURI from parentFolder with an EidLink entry for
            // document and linkId, which is 0 by default.
            if (isLinkNeeded(parentFolder, document))
                return logArgError<DocumentLinkUtil>(
                    () => { return new DocumentLinkUtil(document, parentFolder, () => new ItemURI(parentFolder) { EidLink = new ItemURI.LinkDocEntry(document, linkId) }); },
                    "Link target should be an existing document, the link cannot be created yet!"
                    );

            // No link is needed here, so Link returns the document URI as given.
            return new DocumentLinkUtil(document, parentFolder, () => document);
        }

        public static DocumentLinkUtil CreateFromSource(ItemURI parentFolder, ItemLink shortcut)
        {
            if (shortcut == null) throw new ArgumentNullException(nameof(shortcut));
            // The shortcut's Source becomes the document and the given folder becomes the parent.
            return _CreateFromShortcutInfo(parentFolder, shortcut, new ItemURI(shortcut.Source));
        }

        public static DocumentLinkUtil CreateFromTarget(ItemURI document, ItemLink shortcut)
        {
            if (shortcut == null) throw new ArgumentNullException(nameof(shortcut));
            // Here the shortcut's Target is used as the parent folder and the caller's URI as the
            // document.
            return _CreateFromShortcutInfo(new ItemURI(shortcut.Target), shortcut, document);
        }

        static DocumentLinkUtil _CreateFromShortcutInfo(ItemURI parentFolder, ItemLink shortcut, ItemURI document)
        {
            if (document.IsLinkItselve || !document.HasEid)
                logArgError<int>(
                    () => { throw new ArgumentException($"A link can only link to an existing document: {shortcut}", nameof(shortcut)); },
                    "Link target should be an existing document, the link cannot be created yet!"
                    );
            // Same as Create, except the link entry takes its id from shortcut.Id instead of a
            // caller-supplied value.
            if (isLinkNeeded(parentFolder, document))
                return logArgError<DocumentLinkUtil>(
                    () => { return new DocumentLinkUtil(document, parentFolder, () => new ItemURI(parentFolder) { EidLink = new ItemURI.LinkDocEntry(document, shortcut.Id) }); },
                    "Link target should be an existing document, the link cannot be created yet!"
                    );

            return new DocumentLinkUtil(document, parentFolder, () => document);
        }

    }
}
