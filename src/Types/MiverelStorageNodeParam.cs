namespace Miverel.PowershellClient.Types
{
    /// <summary>
    /// Storage node extended with its storage pool and a priority value.
    /// </summary>
    public class MiverelStorageNodeParam : MiverelStorageNode
    {
        public MiverelStoragePool StoragePool { get; set; }
        public int Priority { get; set; }
    }
}
