using System;

/// <summary>
/// Reader of the strings that the code keeps hidden as numbers, called without a namespace from
/// workplace.searchenginemodule (<c>StringDecoder.ReadString(n)</c>) and AppResources
/// (<c>StringDecoder.DecodeString(n)</c>), so it stands in the global namespace.
/// The table is not part of the project, so nothing is decoded: every call fails with a clear exception.
/// </summary>
public static partial class StringDecoder
{
    public static string ReadString(int id)
    {
        throw new NotSupportedException(ResourceStrings.HiddenStrings.NotAvailableMessage + " (StringDecoder " + id + ")");
    }

    public static string DecodeString(int id)
    {
        throw new NotSupportedException(ResourceStrings.HiddenStrings.NotAvailableMessage + " (StringDecoder " + id + ")");
    }
}
