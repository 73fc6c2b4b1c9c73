/*
 * Unwraps a response whose GetTop10RelationBooksResult key carries the same paged listing shape as
 * BookByCollectionResult.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class GetBookRecommendResult
    {
        [JsonProperty("GetTop10RelationBooksResult")]
        public BookByCollectionResult BookRecommendResult { get; set; }
    }
}
