using Newtonsoft.Json;

namespace inPoint.Core.API.Formats
{
    /// <summary>A folder format offered below a folder: its id and caption.</summary>
    public partial class FolderFormatDTO
    {
        public FolderFormatDTO()
        {
        }

        public FolderFormatDTO(int formatId, string caption)
        {
            FormatId = formatId;
            Caption = caption;
        }

        [JsonProperty("formatId")]
        public int FormatId { get; set; }

        [JsonProperty("caption")]
        public string Caption { get; set; }
    }
}
