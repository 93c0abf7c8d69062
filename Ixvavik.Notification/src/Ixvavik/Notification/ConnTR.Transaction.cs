using System.Data;

namespace Ixvavik.Notification
{
    public partial class ConnTR
    {
        /// <summary>
        /// The current transaction (Factory calls it TR): the same field as <see cref="Transaction"/>,
        /// so it follows CommitAndCreateTransaction and RollbackAndCreateTransaction.
        /// </summary>
        public IDbTransaction TR
        {
            get { return Transaction; }
        }
    }
}
