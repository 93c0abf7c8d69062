/*
 * The result of converting one page: besides the base status and payload, it carries the original
 * height, width and horizontal resolution, the page count, and positioned text boxes for the page
 * and for the highlight matches.
 */
using System;
using System.Runtime.Serialization;

namespace Nornenia.Conversion.Service.Contract
{
    [DataContract]
    public class PageConversionResult : ConversionResult
    {
        [DataMember]
        public int OriginalHeight;
        [DataMember]
        public int OriginalWidth;
        [DataMember]
        public double OriginalResolutionX;
        /// <summary>
        /// When Status is OK, the count of pages of the original file. Otherwise zero.
        /// </summary>
        [DataMember]
        public int PageCount;
        /// <summary>
        /// No constructor sets these arrays, so they stay null unless a converter fills them.
        /// </summary>
        [DataMember]
        public PdfTextInfo[] PdfTextInfos;
        [DataMember]
        public PdfTextInfo[] HighlightTextInfos;

        public PageConversionResult(ConversionStatus status, string statusDetail)
        {
            Status = status;
            StatusDetail = statusDetail;
        }

        public PageConversionResult() : this(ConversionStatus.OK, string.Empty)
        {
        }

        public PageConversionResult(Exception ex) : this(ConversionStatus.Error, ex.Message)
        {
        }
    }
}
