using System.ComponentModel.Composition;

namespace Nornenia.Forms.Controls
{
    /// <summary>
    /// Forms Ui Object
    /// </summary>
    [InheritedExport(typeof(IFormControl))]
    public interface IFormControl
    {
        /// <summary>Unique ID of the control</summary>
        int GUID { get; set; }
        /// <summary>ID will be the Item Id of the field</summary>
        int ID { get; set; }
        /// <summary>
        /// Text identifier, separate from the integer ID.
        /// </summary>
        string InternalID { get; set; }
        /// <summary>
        /// ListField matches this against LookupParentRepositoryID to find dependent lists.
        /// </summary>
        int RepositoryFieldID { get; set; }
        bool IsVisible { get; set; }
        /// <summary>Reference to the form</summary>
        BaseFormData Form { get; set; }
        /// <summary>Reference to the form render that, created it</summary>
        IFormRenderer FormRenderer { get; set; }
    }
}
