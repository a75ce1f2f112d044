using System;


namespace Flash
{
    // Model for Processor data
    public class ProcessorData
    {
        /// <summary>
        /// Each instance allocates a 150,000,000-byte buffer, indexed directly by absolute address
        /// until FinishedLoad compacts it.
        /// </summary>
        private const int MaxTargetSize = 150000000;
        private const int MinHighAddress = 0;
        /// <summary>
        /// LowAddress starts at MaxTargetSize and HighAddress at 0 as the unset markers that
        /// IsEmpty checks for.
        /// </summary>
        private uint lowAddress = MaxTargetSize;
        private uint highAddress = MinHighAddress;
        private byte[] target = new byte[MaxTargetSize];
        private int targetProcessor = 0;

        public ProcessorData()
        {
            // Every byte is preset to 0xFF, matching the padding value used for unsent bytes, so
            // gaps between records are sent as padding.
            for (int i = 0; i < MaxTargetSize; i++)
            {
                target[i] = 0xff;
            }
        }

        /// <summary>
        /// Gets the target bytes.
        /// </summary>
        public byte[] Target { get => target; }

        /// <summary>
        /// Gets or sets the low address value.
        /// </summary>
        public uint LowAddress { get => lowAddress; set => lowAddress = value; }

        /// <summary>
        /// Gets or sets the high address value.
        /// </summary>
        public uint HighAddress { get => highAddress; set => highAddress = value; }

        /// <summary>
        /// Gets or sets the target processor value.
        /// </summary>
        public int TargetProcessor { get => targetProcessor; set => targetProcessor = value; }

        /// <summary>
        /// Gets if the target data starts at the low address in order after the Finish call.
        /// </summary>
        public bool TargetStartsAtLowAddress { get; private set; } = false;

        /// <summary>
        /// Gets if the low and high address values are default(unset).
        /// </summary>
        public bool IsEmpty => HighAddress == MinHighAddress && LowAddress == MaxTargetSize;

        /// <summary>
        /// Shrinks Target to just the inclusive LowAddress..HighAddress range. When LowAddress is
        /// 0, the buffer is kept and indexed by absolute address.
        /// </summary>
        public void FinishedLoad()
        {
            if (LowAddress > 0)
            {
                byte[] newData = new byte[1 + HighAddress - LowAddress];
                Array.Copy(Target, LowAddress, newData, 0, newData.Length);

                target = newData;
                TargetStartsAtLowAddress = true;
            }
        }

    }
}
