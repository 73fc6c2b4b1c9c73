/*
 * A code-and-text result; ServiceResult adds nothing, so it serializes exactly like
 * ValidateMessage.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class ValidateMessage
    {
        [JsonProperty("VMCode")] public string VMCode { get; set; }

        [JsonProperty("Message")] public string Message { get; set; }
    }

    public class ServiceResult : ValidateMessage
    {
    }
}
