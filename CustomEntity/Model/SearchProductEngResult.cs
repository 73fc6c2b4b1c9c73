/*
 * One page of search results: the Product entries under ProductList plus paging counters. It
 * matches BookByCollectionResult except that the list key is ProductList and there is no cache
 * flag.
 */
using System.Collections.Generic;

namespace CustomEntity.Model
{
    using Newtonsoft.Json;

    public class SearchProductEngResult
    {
        [JsonProperty("ProductList")] public List<Product> ProductList { get; set; }

        [JsonProperty("ValidateMessage")] public ValidateMessage ValidateMessage { get; set; }

        [JsonProperty("items_per_page")] public int ItemPerPage { get; set; }

        [JsonProperty("page")] public int Page { get; set; }

        [JsonProperty("total_items")] public int TotalItems { get; set; }

        [JsonProperty("total_pages")] public int TotalPages { get; set; }
    }  
}
