/*
 * Resolves an auto-id source, made of a hierarchy element item URI and an extra-field type, into
 * the hierarchy element and its number extra field by looking the element up through the injected
 * IUnifyWcf. Until Initialize runs, HasValue is false. Source rebuilds the descriptor from the
 * stored raw values rather than from the resolved objects. Another AutoIdGenerator is copied
 * without a lookup, while any other implementation is reduced to its Source and resolved again.
 */
using System;
using System.Threading.Tasks;

namespace Nornenia.Unify.WCF.DocTemplates
{
    public class AutoIdGenerator :
        inPoint.Common.DocTemplates.IAutoIdGenerator
    {


        public AutoIdGenerator( IUnifyWcf unifyWcf )
        {
            if( unifyWcf == null )
            {
                throw new ArgumentNullException( nameof( unifyWcf ) );
            }

            this.unifyWcf = unifyWcf;
        }


        public Nornenia.Unify.Common.HierarchyElement HierarchyElement { get; private set; }

        public Nornenia.Unify.Common.NumberExtraField NumberExtraField { get; private set; }

        /// <summary>
        /// True only when the element was found and its field of the stored type is a
        /// NumberExtraField.
        /// </summary>
        public bool HasValue =>
            ( HierarchyElement != null ) && ( NumberExtraField != null );

        /// <summary>
        /// Built from the stored URI and type, so it keeps the original values even when resolution
        /// found nothing.
        /// </summary>
        public inPoint.Common.DocTemplates.AutoIdSource Source =>
            new inPoint.Common.DocTemplates.AutoIdSource
            {
                HierarchyElementItemUri = hierarchyElementItemUri,
                NumberExtraField = numberExtraFieldType
            };


        public async Task Initialize( inPoint.Common.DocTemplates.AutoIdSource source )
        {
            this.hierarchyElementItemUri = source?.HierarchyElementItemUri;
            // A null source or a missing field type falls back to the enum's zero value.
            this.numberExtraFieldType = source?.NumberExtraField ?? 0;

            // A null or empty URI skips the lookup and leaves the element null.
            HierarchyElement = string.IsNullOrEmpty( this.hierarchyElementItemUri ) ? null : await GetHierarchyElementAsync( this.hierarchyElementItemUri );
            // The as-cast yields null when the field is of another kind, which keeps HasValue
            // false.
            NumberExtraField = HierarchyElement == null ? null : HierarchyElement.GetExtraField( this.numberExtraFieldType ) as Nornenia.Unify.Common.NumberExtraField;
        }

        public async Task Initialize( inPoint.Common.DocTemplates.IAutoIdGenerator source )
        {
            // Copying the resolved state directly avoids a second lookup for the same URI.
            if( source is AutoIdGenerator )
            {
                AutoIdGenerator generator = (AutoIdGenerator)source;

                hierarchyElementItemUri = generator.hierarchyElementItemUri;
                numberExtraFieldType = generator.numberExtraFieldType;
                HierarchyElement = generator.HierarchyElement;
                NumberExtraField = generator.NumberExtraField;
            }
            else
            {
                // A null source passes null here, which clears all stored state.
                await Initialize( source?.Source );
            }
        }


        // private

        private async Task<Nornenia.Unify.Common.HierarchyElement> GetHierarchyElementAsync( string itemUri )
        {
            // Yielding lets the caller continue before the synchronous GetHierarchyElement call
            // runs.
            await Task.Yield();

            return unifyWcf.GetHierarchyElement( itemUri );
        }


        private readonly IUnifyWcf unifyWcf;
        private string hierarchyElementItemUri;
        private Nornenia.Unify.Common.ElementField numberExtraFieldType;
    }
}
