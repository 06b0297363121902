/*
 * Json.NET shape of a fault decode reply: a code, plus IDs paired with description texts for the
 * fault type, failure type, action, and short and long descriptions. Every property ignores nulls.
 * When serializing, null strings are left out. When deserializing, a JSON null is skipped, so an
 * int property keeps 0 instead of failing conversion.
 */
namespace MobileDiagnosticApp.Core.Models.Cloud
{
    using Newtonsoft.Json;

    [JsonObject]
    public class DecodeFaultResponse
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int Code { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int FaultTypeId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FaultTypeDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int FailureTypeId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string FailureTypeDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ActionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ActionDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int ShortDescriptionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string ShortDescription { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int LongDescriptionId { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string LongDescription { get; set; }
    }
}
