using System;
using inPoint.Common.DocTemplates;

namespace Nornenia.Unify.WCF.DocTemplates
{
    /// <summary>
    /// Hands out a new AutoIdGenerator bound to the service for each template run.
    /// </summary>
    public partial class AutoIdGeneratorFactory : IAutoIdGeneratorFactory
    {
        private readonly IUnifyWcf unifyWcf;

        public AutoIdGeneratorFactory(IUnifyWcf unifyWcf)
        {
            if (unifyWcf == null)
            {
                throw new ArgumentNullException(nameof(unifyWcf));
            }
            this.unifyWcf = unifyWcf;
        }

        public IAutoIdGenerator Create()
        {
            return new AutoIdGenerator(unifyWcf);
        }
    }
}
