/*
 * Holds an entity read from JSON as an id, a name and a unit weight, and treats two entities as
 * equal when their Id and Name match.
 */
using Newtonsoft.Json;

namespace Get.Front.DalmeNix.ApiClient
{
    public class EntitiesResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("unitWeight")]
        public double UnitWeight { get; set; }

        /// <summary>
        /// UnitWeight is ignored here, and Id is matched case-sensitively, unlike the
        /// case-insensitive lookup in WeightProductsCacheTryGet.
        /// </summary>
        public override bool Equals(object obj)
        {
            var entitiesResponse = obj as EntitiesResponse;

            return entitiesResponse != null &&
                   Id == entitiesResponse.Id &&
                   Name == entitiesResponse.Name;
        }
    }
}
