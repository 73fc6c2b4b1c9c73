/*
 * Unwraps the Policy object found under the GetGroupPolicyResult key of a response.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class GetGroupPolicyResult
    {
        [JsonProperty("GetGroupPolicyResult")] public Policy GroupPolicyResult { get; set; }
    }

}
