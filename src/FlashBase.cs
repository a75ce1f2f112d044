/*
 * Builds the 64-byte payloads of the flashing protocol in one shared buffer: a header with byte
 * count, start address and processor, then data blocks taken from ProcessorData, then an all-0xFF
 * closing block. BuildInitialReport and BuildReport also advance the reply number the device must
 * return, which the sender compares against each read. Every method returns the same report_buffer
 * array, so each result must be written out before the next Build call overwrites it.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace Flash
{
    public class FlashBase
    {
        // This base object has NO idea about HID, no using Mighty.HID, 
        // no direct knowledge of how data is physically sent.
        internal readonly string fileName;
        internal readonly BackgroundWorker worker;
        internal readonly Flash flash;
        /// <summary>
        /// Reused by every Build method and returned by reference; it holds only the payload,
        /// without the report ID byte.
        /// </summary>
        internal readonly byte[] report_buffer = new byte[64];

        public FlashBase( Flash flash, BackgroundWorker worker, string fileName)
        {
            this.flash = flash;
            this.worker = worker;
            this.fileName = fileName;
        }

        internal byte[] BuildInitialReport(ProcessorData data, ref uint expectedBuffer)
        {
            // Set up initial report_buffer contents
            for (int i = 0; i < 57; i++)
            {
                report_buffer[i] = 0x00;
            }

            // Total number of bytes to download
            uint byteCount = 1 + data.HighAddress - data.LowAddress;
            // Fields are stored big-endian, most significant byte at the lower index: count in
            // 60..63, start address in 56..59, and only the low 16 bits of the processor in
            // 54..55.
            report_buffer[63] = (byte)((byteCount >> 0) & 0xff);
            report_buffer[62] = (byte)((byteCount >> 8) & 0xff);
            report_buffer[61] = (byte)((byteCount >> 16) & 0xff);
            report_buffer[60] = (byte)((byteCount >> 24) & 0xff);

            report_buffer[59] = (byte)((data.LowAddress >> 0) & 0xff);
            report_buffer[58] = (byte)((data.LowAddress >> 8) & 0xff);
            report_buffer[57] = (byte)((data.LowAddress >> 16) & 0xff);
            report_buffer[56] = (byte)((data.LowAddress >> 24) & 0xff);

            report_buffer[55] = (byte)((data.TargetProcessor >> 0) & 0xff);
            report_buffer[54] = (byte)((data.TargetProcessor >> 8) & 0xff);

            // The first data report is sent only after the device answers 1.
            expectedBuffer = 1;

            if (flash.Debug)
            {
                worker.ReportProgress(0, new ProgressReport("ExpectedBuffer", expectedBuffer.ToString("X8")));
            }

            return report_buffer;
        }

        internal byte[] BuildReport(ProcessorData data, ref uint address, ref uint expectedBuffer)
        {
            // We only get here if we havent finished sending the data

            // Build the report buffer contents  here
            for (int i = 0; i < 64; i++)
            {
                // Past HighAddress the rest of the block is padded with 0xFF, so the last report
                // is still a full 64 bytes.
                if (address <= data.HighAddress)
                {
                    // After FinishedLoad compacts the image, Target index 0 holds LowAddress, so
                    // the address is rebased; otherwise Target is indexed by absolute address.
                    if(data.TargetStartsAtLowAddress)
                    {
                        report_buffer[i] = data.Target[address - data.LowAddress];
                    }
                    else
                    {
                        report_buffer[i] = data.Target[address];
                    }

                    address++;
                }
                else
                {
                    report_buffer[i] = 0xff;
                }
            }


            if (flash.Debug)
            {
                worker.ReportProgress(0, new ProgressReport("AddressTextBox", address.ToString("X8")));
            }

            // Each data report raises the expected reply by one: 1 after the header, 2 after the
            // first block, 3 after the second.
            expectedBuffer++;



            // Once address passes HighAddress, the expected reply resets to 0 and LastTime is
            // set.
            if(address > data.HighAddress)
            {
                expectedBuffer = 0;
                flash.LastTime = true;

                if (flash.Debug)
                {
                    worker.ReportProgress(0, new ProgressReport("Last", flash.LastTime.ToString()));
                }
            }

            if (flash.Debug)
            {
                worker.ReportProgress(0, new ProgressReport("ExpectedBuffer", expectedBuffer.ToString("X8")));
            }

            return report_buffer;
        }

        internal byte[] BuildFinalReport()
        {
            // The closing report carries no data; every byte is 0xFF.
            for (int i = 0; i < 64; i++)
            {
                report_buffer[i] = 0xff;
            }
            return report_buffer;
        }

    }  // End Class

}  // End Namespace
