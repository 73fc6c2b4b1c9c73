/*
 * Holds one page of a book listing: the products on it plus the counters page, items_per_page,
 * total_items and total_pages, all read from JSON through the Newtonsoft key mappings.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class BookByCollectionResult
    {
        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        [JsonProperty("cache")] public bool Cache { get; set; }

        [JsonProperty("items_per_page")] public int ItemPerPage { get; set; }

        [JsonProperty("page")] public int Page { get; set; }

        [JsonProperty("products")] public List<Product> Products { get; set; }

        [JsonProperty("total_items")] public int TotalItem { get; set; }

        [JsonProperty("total_pages")] public int TotalPage { get; set; }
    }
}
