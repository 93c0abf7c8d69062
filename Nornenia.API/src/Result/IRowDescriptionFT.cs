/*
 * A full-text row description; unlike IRowDescription, its AclId is a string.
 */
namespace Nornenia.API.Result
{
    public interface IRowDescriptionFT
    {        
        string TextUri { get; }
        string AclId { get; }
    }
}
