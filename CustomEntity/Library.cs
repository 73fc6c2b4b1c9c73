using System.Collections.Generic;
using Newtonsoft.Json;

namespace CustomEntity
{
    public class Library
    {
        [JsonProperty("ID")] public int ID { get; set; }

        [JsonProperty("Name")] public string Name { get; set; }

        [JsonProperty("Domain")] public string Domain { get; set; }

        [JsonProperty("DonViID")] public int DonViID { get; set; }

        /// <summary>
        /// Read-only alias of Name. Json.NET writes it out but cannot set it when reading.
        /// </summary>
        public string LibraryName => Name;
    }

    public class LibraryResult
    {
        [JsonProperty("GetLibrariesResult")] public List<Library> Library { get; set; }
    }
}
