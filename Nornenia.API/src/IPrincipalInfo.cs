/*
 * Describes a user or group principal: id, names, type, source, deletion state, optional tenant
 * and whether it is hidden.
 */
namespace Nornenia.API
{
    #region IPrincipal

    public interface IPrincipalInfo
    {
        int Id { get; }

        string Name { get; }

        string DisplayName { get; }

        PrincipalType PrincipalType { get; }

        PrincipalSource PrincipalSource { get; }

        UserDeletionState Deleted { get; }

        int? TenantId { get; }

        bool Hidden { get; }
    }

    #endregion

    
}
