namespace StarStack.Utils
{
    /// <summary>
    /// Synchronization states, numbered as the node SDK's HA sync status.
    /// </summary>
    public enum TaskStatusEnum
    {
        Synchronized = 1,
        Synchronizing = 2,
        WaitingForSynchronization = 3
    }
}
