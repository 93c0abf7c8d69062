using System;
using System.Threading.Tasks;
using Nornenia.Unify.Common;

namespace inPoint.Common.DocTemplates
{
    /// <summary>
    /// What the placeholders of a template are filled for: the target element (its item URI and
    /// format), the name of the new document and its auto id generator.
    /// </summary>
    public partial class ReplacePlaceholdersScope
    {
        public ElementFormat TargetElementFormat { get; private set; }

        public string TargetDocumentName { get; private set; }

        public string TargetElementItemUri { get; private set; }

        public IAutoIdGenerator AutoIdGenerator { get; private set; }

        /// <summary>
        /// Builds the scope and initializes a new auto id generator from <paramref name="autoIdSource"/>
        /// (a null source leaves the generator without value).
        /// </summary>
        public static async Task<ReplacePlaceholdersScope> Create(ElementFormat targetElementFormat, string targetDocumentName,
            string targetElementItemUri, IAutoIdGeneratorFactory autoIdGeneratorFactory, AutoIdSource autoIdSource)
        {
            if (autoIdGeneratorFactory == null)
            {
                throw new ArgumentNullException(nameof(autoIdGeneratorFactory));
            }
            IAutoIdGenerator generator = autoIdGeneratorFactory.Create();
            if (generator == null)
            {
                throw new InvalidOperationException("The auto id generator factory returned no generator.");
            }
            await generator.Initialize(autoIdSource).ConfigureAwait(false);
            return new ReplacePlaceholdersScope
            {
                TargetElementFormat = targetElementFormat,
                TargetDocumentName = targetDocumentName,
                TargetElementItemUri = targetElementItemUri,
                AutoIdGenerator = generator,
            };
        }
    }
}
