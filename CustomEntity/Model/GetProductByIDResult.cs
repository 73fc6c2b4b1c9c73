/*
 * Unwraps the ProductDetail object found under the GetProductByIDResult key of a response.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class GetProductByIDResult
    {
        [JsonProperty("GetProductByIDResult")] public ProductDetail ProductDetailResult { get; set; }
    } 
}
