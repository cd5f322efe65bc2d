namespace StarStack.Utils
{
    public static class ValueConvertor
    {
        /// <summary>
        /// The 64-bit value whose upper half is high and lower half is low.
        /// </summary>
        public static ulong ConvertFrom32BitTo64(uint high, uint low)
        {
            return (ulong)high << 32 | low;
        }
    }
}
