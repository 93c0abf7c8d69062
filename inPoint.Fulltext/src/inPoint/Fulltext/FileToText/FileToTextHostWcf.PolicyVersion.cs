using System;
using System.Runtime.CompilerServices;
using System.ServiceModel.Description;

namespace inPoint.Fulltext.FileToText
{
    public partial class FileToTextHostWcf
    {
        /// <summary>
        /// Exports metadata in WS-Policy 1.5. Mono's WCF has no setter for the policy version (it
        /// always exports its one version), so there the setting is skipped and the host still starts.
        /// </summary>
        private static void SetPolicyVersion15(ServiceMetadataBehavior smb)
        {
            try
            {
                SetPolicyVersion15Core(smb);
            }
            catch (MissingMethodException)
            {
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetPolicyVersion15Core(ServiceMetadataBehavior smb)
        {
            smb.MetadataExporter.PolicyVersion = PolicyVersion.Policy15;
        }
    }
}
