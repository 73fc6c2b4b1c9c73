/*
 * Two wrappers read the same SearchProductEngResult shape, one from the SearchEngFullResult key
 * and one from the SearchEngResult key.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class SearchProductServiceResult
    {
        [JsonProperty("SearchEngFullResult")] public SearchProductEngResult SearchResult { get; set; }
    }

    public class SearchEngServiceResult
    {
        [JsonProperty("SearchEngResult")] public SearchProductEngResult SearchResult { get; set; }
    }

}
