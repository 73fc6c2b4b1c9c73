/*
 * Flat record of one group policy, read from the object under the GetGroupPolicyResult key.
 * Quotas, time-outs, level and fees are ints, permissions are bools, and contact and date fields
 * are strings. A missing key leaves 0, false or null, while a JSON null on any int or bool field
 * makes Newtonsoft throw.
 */
using Newtonsoft.Json;

namespace CustomEntity.Model
{
    public class Policy
    {
        [JsonProperty("AccessLevel")] public int AccessLevel { get; set; }

        [JsonProperty("AllowSecretData")] public bool AllowSecretData { get; set; }

        [JsonProperty("Download")] public bool Download { get; set; }

        [JsonProperty("EdataQuota")] public int EdataQuota { get; set; }

        [JsonProperty("EdataRenewAlert")] public int EdataRenewAlert { get; set; }

        [JsonProperty("EdataRenewTime")] public int EdataRenewTime { get; set; }

        [JsonProperty("EdataRenewTimeOut")] public int EdataRenewTimeOut { get; set; }

        [JsonProperty("EdataTimeView")] public int EdataTimeView { get; set; }

        [JsonProperty("Email")] public string Email { get; set; }

        /// <summary>
        /// Kept as text with no date parsing, so whatever format the service sends is stored
        /// unchanged; StartDate works the same way.
        /// </summary>
        [JsonProperty("EndDate")] public string EndDate { get; set; }

        [JsonProperty("Fees")] public int Fees { get; set; }

        [JsonProperty("FullName")] public string FullName { get; set; }

        [JsonProperty("HoldQuota")] public int HoldQuota { get; set; }

        [JsonProperty("HoldTurnTimeOut")] public int HoldTurnTimeOut { get; set; }

        [JsonProperty("ILLQuota")] public int ILLQuota { get; set; }

        [JsonProperty("ImageURL")] public string ImageURL { get; set; }

        [JsonProperty("LoanQuota")] public int LoanQuota { get; set; }

        [JsonProperty("Priority")] public int Priority { get; set; }

        [JsonProperty("RequestTimeOut")] public int RequestTimeOut { get; set; }

        [JsonProperty("StartDate")] public string StartDate { get; set; }

        [JsonProperty("Telephone")] public string Telephone { get; set; }

        [JsonProperty("Username")] public string Username { get; set; }

        [JsonProperty("ViewFull")] public bool ViewFull { get; set; }

        [JsonProperty("ViewTrailer")] public bool ViewTrailer { get; set; }

        /// <summary>
        /// The only key here that starts in lowercase; serialization writes it as libraryQuota.
        /// </summary>
        [JsonProperty("libraryQuota")] public int LibraryQuota { get; set; }
    }
}
