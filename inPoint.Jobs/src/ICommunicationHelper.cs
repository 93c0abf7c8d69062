/*
 * Declares how to open, close and read the state of WCF communication objects.
 */
using System.ServiceModel;

namespace inPoint.Jobs
{
    public interface ICommunicationHelper
    {
        void Open(ICommunicationObject co);
        void Close(ICommunicationObject co);
        CommunicationState? GetState(ICommunicationObject co);
    }
}
