using System;

namespace Nornenia.Forms.Controls
{
    /// <summary>
    /// Type of separtor
    /// </summary>
    public enum SeparatorStyle
    {
        /// <summary>
        /// Plain line separator.
        /// </summary>
        Line,
        /// <summary>
        /// Image separator; SeparatorControl holds the image URL in SepImgUrl.
        /// </summary>
        Image
    }
}
