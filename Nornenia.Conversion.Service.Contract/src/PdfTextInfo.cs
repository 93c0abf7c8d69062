/*
 * A serializable record of one text string with its box, given as Top, Left, Width and Height
 * doubles.
 */
using System;

namespace Nornenia.Conversion.Service.Contract
{
    [Serializable]
    public class PdfTextInfo
    {
        public double Top { get; set; }
        public double Left { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public string Text { get; set; }
    }
}
