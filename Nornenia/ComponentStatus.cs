namespace Nornenia
{
    /// <summary>
    /// State of a system component (archive, archive unit, repository, hierarchy, tenant). Stored as
    /// an int (for example the ci_state column): 0 is read for a missing value and is not active,
    /// 3 marks removed components (queries skip "ci_state &lt;&gt; 3").
    /// The callers use several names for the normal, active state; they all have the value of
    /// <see cref="Active"/>, so a comparison with any of them means the same.
    /// </summary>
    public enum ComponentStatus
    {
        None = 0,

        Active = 1,
        /// <summary>Same as <see cref="Active"/> (archive and archive unit state).</summary>
        Standard = Active,
        /// <summary>Same as <see cref="Active"/> (tenant state).</summary>
        Enabled = Active,
        /// <summary>Same as <see cref="Active"/> (new archive units).</summary>
        ComponentActive = Active,
        /// <summary>Same as <see cref="Active"/> (overall health of a site).</summary>
        OK = Active,

        Disabled = 2,
        Deleted = 3,
        /// <summary>The component's configuration points at something that cannot be found.</summary>
        Invalid = 4,
        /// <summary>Parts of the component are missing or belong elsewhere.</summary>
        Incomplete = 5,
        Failed = 6,
    }
}
