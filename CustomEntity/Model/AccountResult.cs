using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class AccountResult
    {
        [JsonProperty("LoginResult")] public Account Account { get; set; }
    }

    public class Account
    {
        [JsonProperty("UserID")] public long UserID { get; set; }

        [JsonProperty("UserName")] public string UserName { get; set; }

        [JsonProperty("Token")] public string Token { get; set; }

        /// <summary>
        /// VMCode here carries the login result code.
        /// </summary>
        [JsonProperty("Message")] public AccountMessage Message { get; set; }

        /// <summary>
        /// UserPassword and KeepLoggedIn have no JsonProperty and bind by their member names.
        /// </summary>
        public string UserPassword { get; set; }

        public int KeepLoggedIn { get; set; }
    }

    public class AccountMessage
    {
        [JsonProperty("VMCode")] public string VMCode { get; set; }

        [JsonProperty("MessageContent")] public string MessageContent { get; set; }
    }
}
