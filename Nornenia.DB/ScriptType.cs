namespace Nornenia.DB
{
    /// <summary>The kind of change script a <see cref="Scripting.DBScript"/> records.</summary>
    public enum ScriptType
    {
        NorneniaConfiguration,
        RepositoryRegister,
    }
}
