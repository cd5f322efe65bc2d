/*
 * Serializable description of a target, linking its names to an optional device and to its node.
 */
using Newtonsoft.Json;

namespace Miverel.PowershellClient.Types
{
    [Serializable]
    [JsonObject(MemberSerialization.OptOut)]
    public class MiverelTarget
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public string Alias { get; set; }
        /// <summary>
        /// NodeId appears in JSON under the name "Node", so JSON producers and consumers must use
        /// that key.
        /// </summary>
        [JsonProperty(PropertyName = "Node")]
        public string NodeId { get; set; }
        /// <summary>
        /// Null when no matching device was found for the node.
        /// </summary>
        public MiverelDevice Device { get; set; }
        public bool HasSessions { get; set; }
    }
}
