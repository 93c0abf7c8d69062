/*
 * Names a repository together with its table name.
 */
namespace Nornenia.API
{
    public interface IRepository
    {
        string TableName { get; }
        string RepositoryName { get; }        
    }
}
