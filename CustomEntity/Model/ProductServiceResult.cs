/*
 * Unwraps the paged BookByCollectionResult listing found under the GetAllBookByCollectionIDResult
 * key of a response.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class ProductServiceResult
    {
        [JsonProperty("GetAllBookByCollectionIDResult")] public BookByCollectionResult BookByCollectionResult { get; set; }
    }     
}
