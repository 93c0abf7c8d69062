namespace Nornenia.Forms.Controls
{
    /// <summary>
    /// Minimum metadata information for the FormControl
    /// </summary>
    public interface IFormControlMetadata
    {
        /// <summary>
        /// This value should match a valid FormControl class) ex. Nornenia.Forms.Controls.LabelControl
        /// </summary>
        string Name { get; }
    }
}
