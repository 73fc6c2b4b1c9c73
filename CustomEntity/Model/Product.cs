/*
 * Summary of one book as listed in paged results, mapped from JSON by Newtonsoft. It shares many
 * keys with ProductDetail but has no file lists, description or status. Its prices and ids are all
 * ints, so a null on those keys throws during deserialization.
 */
namespace CustomEntity.Model
{
    using Newtonsoft.Json;

    public class Product
    {
        [JsonProperty("ID")] public int ID { get; set; }

        [JsonProperty("RatingNumber")] public int RatingNumber { get; set; }

        [JsonProperty("RecordQuantity")] public int RecordQuantity { get; set; }

        [JsonProperty("category_code")] public string CategoryCode { get; set; }

        [JsonProperty("category_id")] public int CategoryID { get; set; }

        [JsonProperty("category_name")] public string CategoryName { get; set; }

        [JsonProperty("category_type")] public string CategoryType { get; set; }

        [JsonProperty("cover_price")] public int CoverPrice { get; set; }

        [JsonProperty("creator_name")] public string CreatorName { get; set; }

        [JsonProperty("free")] public bool Free { get; set; }

        /// <summary>
        /// Kept under its JSON name iDonVi; ProductDetail has the same key with the same int type.
        /// </summary>
        [JsonProperty("iDonVi")] public int iDonVi { get; set; }

        [JsonProperty("product_code")] public string ProductCode { get; set; }

        [JsonProperty("product_cover")] public string ProductCover { get; set; }

        [JsonProperty("product_price")] public int ProductPrice { get; set; }

        [JsonProperty("product_title")] public string ProductTitle { get; set; }

        [JsonProperty("publisher_name")] public string PublisherName { get; set; }

        [JsonProperty("Author")] public string Author { get; set; }
    }
}
