using Newtonsoft.Json;

namespace CustomEntity
{
    public class Book
    {
        [JsonProperty("BookId")] public long BookId { get; set; }

        [JsonProperty("BookCode")] public string BookCode { get; set; }

        [JsonProperty("BookName")] public string BookName { get; set; }

        [JsonProperty("BookCover")] public string BookCover { get; set; }

        [JsonProperty("Author")] public string Author { get; set; }

        [JsonProperty("LibraryId")] public int LibraryId { get; set; }

        [JsonProperty("LibraryName")] public string LibraryName { get; set; }

        [JsonProperty("LibraryDomain")] public string LibraryDomain { get; set; }

        [JsonProperty("DonViId")] public int DonViId { get; set; }

        [JsonProperty("UserName")] public string UserName { get; set; }

        /// <summary>
        /// Null when the payload omits RemainDate or sends null.
        /// </summary>
        [JsonProperty("RemainDate")] public double? RemainDate { get; set; }

        /// <summary>
        /// The members below carry no JsonProperty. Json.NET still binds them by name, so they stay
        /// default unless a payload uses the same keys.
        /// </summary>
        public string Password { get; set; }

        public string GetDataDate { get; set; }

        public bool IsDownload { get; set; }

        public string RemainDateText { get; set; }

        public string VisibleContextMenu { get; set; }

        public string VisibleDownloadIcon { get; set; }

        public string WithImage { get; set; }

        public string HeightImage { get; set; }
    }
}
