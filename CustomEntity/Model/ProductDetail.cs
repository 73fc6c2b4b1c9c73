/*
 * Full record of one book as returned under GetProductByIDResult, with its file entries in two
 * lists: ProductData and ProductPdf. Both entry types share the CheckSum, FileSize, FileTitle, ID,
 * Position, Type and Url keys. ProductPdf widens the numbers to long and adds a Link map plus
 * three properties with defaults. CacheDownloadBook stores lists of these records.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class ProductDetail
    {
        [JsonProperty("ID")] public int ID { get; set; }

        [JsonProperty("Author")] public string Author { get; set; }

        [JsonProperty("NameAuthorTutor")] public string NameAuthorTutor { get; set; }

        [JsonProperty("KyHieu")] public string KyHieu { get; set; }

        [JsonProperty("NgayBanHanh")] public string NgayBanHanh { get; set; }

        [JsonProperty("NgayHieuLuc")] public string NgayHieuLuc { get; set; }

        [JsonProperty("CoQuanBanHanh")] public string CoQuanBanHanh { get; set; }

        [JsonProperty("Publisher")] public string Publisher { get; set; }

        [JsonProperty("Location")] public string Location { get; set; }

        [JsonProperty("Date")] public string Date { get; set; }

        /// <summary>
        /// Declared as string here although Policy uses int for the same key, so the value is held
        /// as text; Page and PageSize are strings as well.
        /// </summary>
        [JsonProperty("EdataQuota")] public string EdataQuota { get; set; }

        [JsonProperty("Page")] public string Page { get; set; }

        [JsonProperty("PageSize")] public string PageSize { get; set; }

        [JsonProperty("RecordQuantity")] public int RecordQuantity { get; set; }

        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        [JsonProperty("Status")] public int Status { get; set; }

        [JsonProperty("category_code")] public string CategoryCode { get; set; }

        [JsonProperty("category_id")] public int CategoryID { get; set; }

        [JsonProperty("category_name")] public string CategoryName { get; set; }

        [JsonProperty("category_type")] public string CategoryType { get; set; }

        [JsonProperty("free")] public bool Free { get; set; }

        [JsonProperty("iDonVi")] public int iDonVi { get; set; }

        [JsonProperty("isClassBook")] public bool isClassBook { get; set; }

        [JsonProperty("organization")] public int Organization { get; set; }

        [JsonProperty("product_code")] public string ProductCode { get; set; }

        [JsonProperty("product_cover")] public string ProductCover { get; set; }

        [JsonProperty("product_data")] public List<ProductData> ProductDatas { get; set; }

        [JsonProperty("product_description")] public string ProductDescription { get; set; }

        [JsonProperty("product_pdf")] public List<ProductPdf> ProductPdfs { get; set; }

        [JsonProperty("product_price")] public int ProductPrice { get; set; }

        [JsonProperty("product_thumb")] public string ProductThumb { get; set; }

        /// <summary>
        /// Nullable, so a JSON null or a missing key leaves null, which tells absence apart from a
        /// real 0; the non-nullable int fields would throw on null.
        /// </summary>
        [JsonProperty("product_time")] public int? ProductTime { get; set; }

        [JsonProperty("product_title")] public string ProductTitle { get; set; }

        [JsonProperty("publisher_name")] public string PublisherName { get; set; }
        

    }

    public class ProductData
    {
        [JsonProperty("CheckSum")] public string CheckSum { get; set; }

        /// <summary>
        /// An int holds at most 2,147,483,647; ProductPdf maps the same key to long, so larger
        /// sizes fit only there.
        /// </summary>
        [JsonProperty("FileSize")] public int FileSize { get; set; }

        [JsonProperty("FileTitle")] public string FileTitle { get; set; }

        [JsonProperty("ID")] public int ID { get; set; }
        [JsonProperty("Position")] public int Position { get; set; }
        [JsonProperty("Type")] public string Type { get; set; }
        [JsonProperty("Url")] public string Url { get; set; }
    }

    public class ProductPdf
    {
        [JsonProperty("CheckSum")] public string CheckSum { get; set; }

        [JsonProperty("FileSize")] public long FileSize { get; set; }

        [JsonProperty("FileTitle")] public string FileTitle { get; set; }

        [JsonProperty("ID")] public long ID { get; set; }
        [JsonProperty("Position")] public long Position { get; set; }
        [JsonProperty("Type")] public string Type { get; set; }
        [JsonProperty("Url")] public string Url { get; set; }
        /// <summary>
        /// Filled from a JSON object with string values, and left null when the key is absent.
        /// </summary>
        [JsonProperty("Link")] public Dictionary<string, string> Link { get; set; }

        /// <summary>
        /// There is no JsonProperty, so the key is Forder; the empty-string initializer stays when
        /// that key is absent.
        /// </summary>
        public string Forder { get; set; } = "";

        /// <summary>
        /// Starts as an empty string; a missing Format key keeps that value, while an explicit JSON
        /// null replaces it with null.
        /// </summary>
        [JsonProperty("Format")] public string Format { get; set; } = "";

        /// <summary>
        /// There is no JsonProperty, so the key is HaveZip; the value defaults to 0 when the key is
        /// absent.
        /// </summary>
        public long HaveZip { get; set; } = 0;
    }
}
