using System.Xml.Serialization;

namespace Nornenia.API
{
    /// <summary>
    /// Describes a list of available right enums
    /// </summary>    
    [XmlRoot("ItemRights",
             Namespace = "http://www.vendor.example/schemas/Nornenia.API")]
    public enum ItemRights
    {    
        /// <summary>
        /// Member order sets the numeric values, so new rights go at the end.
        /// </summary>
        Create,
        Read,
        Modify,
        Delete,
        ChangePermission,
        Export
    }
}
