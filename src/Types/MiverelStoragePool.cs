using Newtonsoft.Json;

namespace Miverel.PowershellClient.Types
{
    /// <summary>
    /// OptOut serializes every public member, including these plain public fields.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class MiverelStoragePool
    {
        /// <summary>
        /// Amounts use decimal, so serialized values keep their exact figures.
        /// </summary>
        public decimal SizeRemaining;
        public decimal Size;
        public string StoragePoolPath;
    }
}
