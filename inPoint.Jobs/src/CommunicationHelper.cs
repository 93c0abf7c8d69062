/*
 * Null-tolerant wrappers for a WCF communication object: Open and Close skip a null object instead
 * of throwing.
 */
namespace inPoint.Jobs
{
    public class CommunicationHelper : ICommunicationHelper
    {
        public void Open(System.ServiceModel.ICommunicationObject co)
        {
            if (co != null)
            {
                co.Open();
            }
        }

        public void Close(System.ServiceModel.ICommunicationObject co)
        {
            if (co != null)
            {
                co.Close();
            }
        }

        /// <summary>
        /// The nullable return lets a null object read as null, distinct from every real
        /// CommunicationState.
        /// </summary>
        public System.ServiceModel.CommunicationState? GetState(System.ServiceModel.ICommunicationObject co)
        {
            if (co == null)
            {
                return null;
            }

            return co.State;
        }
    }
}
