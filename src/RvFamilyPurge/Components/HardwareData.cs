/*
 * Holds the five hardware identifier strings for BIOS, board, CPU, disk and video controller, and
 * maps each one to a camelCase JSON key through Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace RvFamilyPurge.Components
{
    public class HardwareData
    {
        [JsonProperty("biosId")]
        public string BiosId { get; set; }

        [JsonProperty("boardId")]
        public string BoardId { get; set; }

        [JsonProperty("cpuId")]
        public string CpuId { get; set; }

        [JsonProperty("diskId")]
        public string DiskId { get; set; }

        [JsonProperty("vidId")]
        public string VidId { get; set; }
    }
}
