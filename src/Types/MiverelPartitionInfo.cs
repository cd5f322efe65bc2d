/*
 * Identifies a disk partition by object id, GUID and disk id, with number and size as decimals.
 */
using System;

namespace Miverel.PowershellClient.Types
{
    public class MiverelPartitionInfo
    {
        public string ObjectId { get; set; }
        public string Guid { get; set; }
        public string DiskId { get; set; }
        public decimal PartitionNumber { get; set; }
        public decimal Size { get; set; }
    }
}
