namespace inPoint.Common.Purge
{
    /// <summary>Rules for the status changes an administrator may ask for (PurgeJob_ChangeRequest).</summary>
    public static partial class PurgeStatusExtensions
    {
        /// <summary>
        /// True when a request in status <paramref name="from"/> may be switched to <paramref name="to"/>:
        /// forward through the preparation steps (created, listing items, validating, validated,
        /// released for the job as <see cref="PurgeStatus.Verify"/>), back to listing items while it is
        /// not yet released, and to <see cref="PurgeStatus.Supercede"/> (cancel) as long as the job has
        /// not finished it. The end states (audit ready/overload, superseded) and the states the job
        /// sets itself are never reached by a switch, and a request already being cancelled stays so.
        /// A switch to the same status is not a change and is refused.
        /// </summary>
        public static bool CanSwitch(this PurgeStatus from, PurgeStatus to)
        {
            if (from == to)
            {
                return false;
            }
            switch (from)
            {
                case PurgeStatus.StatusCreated:
                    return to == PurgeStatus.StatusListItem || to == PurgeStatus.StatusValidating || to == PurgeStatus.Supercede;
                case PurgeStatus.StatusListItem:
                    return to == PurgeStatus.StatusValidating || to == PurgeStatus.Supercede;
                case PurgeStatus.StatusValidating:
                    return to == PurgeStatus.StatusValidated || to == PurgeStatus.StatusListItem || to == PurgeStatus.Supercede;
                case PurgeStatus.StatusValidated:
                    return to == PurgeStatus.Verify || to == PurgeStatus.StatusListItem || to == PurgeStatus.Supercede;
                case PurgeStatus.Verify:
                    return to == PurgeStatus.Supercede;
                default:
                    return false;
            }
        }
    }
}
