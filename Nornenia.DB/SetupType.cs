namespace Nornenia.DB
{
    /// <summary>
    /// Which kind of setup opened a logging connection (<see cref="DBAccess.ConnectDBLogger"/>).
    /// </summary>
    public enum SetupType
    {
        Undefined = 0,
    }
}
