/*
 * Drives a complete firmware flash over USB HID: it finds the device by VID and PID, has Flash
 * turn the file into a list of ProcessorData, then sends each entry in turn through a handshake in
 * SendData. For each entry it writes a header report and then 64-byte data blocks, writing only
 * after the device's 4-byte reply matches the count kept by FlashBase. Debug values reach the form
 * as ProgressReport objects in ReportProgress, while plain status goes as strings. An opened
 * device receives the all-0xFF closing report and is closed whether the run succeeds or not.
 */
using Mighty.HID;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;

namespace Flash
{
    public class FlashHIDDev : FlashBase, IFlashProgrammer
    {
        /// <summary>
        /// One report ID byte followed by the 64 payload bytes, reused for every write.
        /// </summary>
        byte[] outputReport = new byte[65];

        public FlashHIDDev( Flash flash, BackgroundWorker worker, string fileName) : base(flash, worker, fileName)
        {

        }

        public void FlashInstrument()
        {
            HIDDev hidDevice = null;
            Stopwatch s = new Stopwatch();

            try
            {
                if (Connect(out hidDevice))
                {
                    worker.ReportProgress(0, "Pre - Processing firmware file - Please Wait");
                    flash.WaitForBootLoader(worker);

                    if (!flash.ProcessFile(worker, fileName))
                    {
                        worker.ReportProgress(0, "Error processing firmware file - Please check the file and try again.");
                        return;
                    }

                    // Started only here, so the reported time leaves out waiting for the boot
                    // loader and processing the file.
                    s.Start();

                    // Entries are sent in list order, and the first failure ends the run without
                    // sending the rest.
                    for(int i = 0; i < flash.ProcessorDataList.Count; i++)
                    {
                        ProcessorData data = flash.ProcessorDataList[i];

                        if (!SendData(hidDevice, data, i + 1, flash.ProcessorDataList.Count))
                        {
                            return; // Error message is handled in SendData
                        }
                    }

                    worker.ReportProgress(100, $"Data sent successfully. ({s.Elapsed:hh\\:mm\\:ss})");
                }
            }
            catch (Exception ex)
            {
                worker.ReportProgress(0, "Error: " + ex.Message);
            }
            finally
            {
                s.Stop();

                // Runs after success, an exception or an early return alike, so an opened device
                // gets the closing report, followed by a 10 ms pause, before Close.
                if (hidDevice != null)
                {
                    byte[] finalReport = BuildFinalReport();
                    WriteReport(hidDevice, finalReport, 10);
                    hidDevice.Close();
                }
            }
        
            
        }

        private bool Connect(out HIDDev hidDevice)
        {
            // Every enumerated device is logged to the console; the first with VID 0x103E and PID
            // 0x42E is opened and the search stops.
            foreach (var current in HIDBrowse.Browse())
            {
                Console.WriteLine("VID = " + current.Vid.ToString("X4") + " PID = " + current.Pid.ToString("X4") + " Product: " + current.Product);

                if (current.Vid == 0x103E && current.Pid == 0x42E)
                {
                    hidDevice = new HIDDev();
                    if (!hidDevice.Open(current))
                    {
                        worker.ReportProgress(0, "Failed to open HID device.");
                        hidDevice = null;
                        return false;
                    }

                    if (flash.Debug)
                    {
                        worker.ReportProgress(0, new ProgressReport("VID", current.Vid.ToString("X4")));
                        worker.ReportProgress(0, new ProgressReport("PID", current.Pid.ToString("X4")));
                        // These lengths match the 5-byte read buffer in SendData and the 64-byte
                        // payload written by WriteReport.
                        worker.ReportProgress(0, new ProgressReport("InputLength", "5"));
                        worker.ReportProgress(0, new ProgressReport("OutputLength", "64"));
                    }
                    return true;
                }
            }
            hidDevice = null;
            worker.ReportProgress(0, "No Device Found - Check Device is in Flash Mode");
            return false;
        }

        /// <summary>
        /// Returns false on cancellation, on an 0xFFFFFFFF reply after the header, or after five
        /// seconds without an accepted reply; number and total only label the status text.
        /// </summary>
        private bool SendData(HIDDev hidDevice, ProcessorData data, int number, int total)
        {
            Stopwatch s = new Stopwatch();
            s.Start();

            uint readReport;
            int progress = 0;
            flash.TestVal = 0;

            uint expectedBuffer = 0;

            if (hidDevice == null)
            {
                worker.ReportProgress(0, "No Device Found - Check Device is in Flash Mode");
                s.Stop();
                return false;
            }

            // readBuffer will be 5 bytes
            byte[] readBuffer = new byte[5];

            uint outputAddress = data.LowAddress; // This keeps incrementing until it reaches the high address
            bool debug = flash.Debug;

            // Calculate total range and ensure it's non-zero to avoid divide-by-zero.
            double totalRange = (double)data.HighAddress - data.LowAddress;
            // For example a one-byte range where HighAddress equals LowAddress.
            if (totalRange <= 0)
            {
                totalRange = 1.0;  // Avoid division by zero.
            }

            // Since we start sending data, first should be true
            bool first = true;
            bool last = false;

            if (debug)
            {
                worker.ReportProgress(0, new ProgressReport("First", first.ToString()));
                worker.ReportProgress(0, new ProgressReport("Last", last.ToString()));
                worker.ReportProgress(0, new ProgressReport("LowAddressTextBox", data.LowAddress.ToString("X8")));
                worker.ReportProgress(0, new ProgressReport("HighAddressTextBox", data.HighAddress.ToString("X8")));
                worker.ReportProgress(0, new ProgressReport("AddressTextBox", outputAddress.ToString("X8")));
            }

            int callbackCnt = 0;
            int lastProgressReport = -1;

            // Created stopped and first started by Restart after an accepted reply, so the wait
            // for the device's first answer has no five-second limit; afterwards it measures time
            // since the last accepted reply.
            Stopwatch timeout = new Stopwatch();
            // HighAddress is inclusive, so the loop exits once outputAddress passes it.
            while (outputAddress <= data.HighAddress)
            {
                if (worker.CancellationPending)
                {
                    worker.ReportProgress(0, "Operation cancelled by user.");
                    timeout.Stop();
                    s.Stop();
                    return false;
                }

                readReport = ReadReport(hidDevice, readBuffer, debug);
                // 0xFFFFFFFF is accepted only as the answer before the header; once the header is
                // out it ends the entry with an error.
                if (readReport == 0xffffffff && !first)
                {
                    worker.ReportProgress(0, "Programming Error - Halt");
                    timeout.Stop();
                    s.Stop();
                    return false;
                }

                // The header goes out when the device answers expectedBuffer (0 at start) or
                // 0xFFFFFFFF; after that a data block goes out only when the reply equals the
                // value BuildReport left in expectedBuffer.
                if (readReport == expectedBuffer || (readReport == 0xffffffff && first))
                {
                    // Tested before the header block, so the pass that sends the header cannot
                    // also send data; the first block waits for the next reply, which must be 1.
                    if (!first && !last)
                    {
                        // Calculate progress (avoid divide-by-zero).
                        progress = (int)(100.0 * (((double)outputAddress - data.LowAddress) / totalRange));

                        // Only changes in the percentage are passed on.
                        if (lastProgressReport != progress)
                        {
                            worker.ReportProgress(progress, "");
                        }

                        lastProgressReport = progress;

                        // Build the actual data packets we need to write to the device
                        byte[] writeReport_buffer = BuildReport(data, ref outputAddress, ref expectedBuffer);
                        // No delay, so blocks go out as fast as matching replies arrive.
                        WriteReport(hidDevice, writeReport_buffer, 0);
                        callbackCnt++;
                    }

                    if (first && !last)
                    {
                        // First message - just addresses etc but no data
                        byte[] initialReport_buffer = BuildInitialReport(data, ref expectedBuffer);
                        // A 20 ms pause follows the header before the next read.
                        WriteReport(hidDevice, initialReport_buffer, 20);
                        first = false;

                        if (debug)
                        {
                            worker.ReportProgress(0, new ProgressReport("First", first.ToString()));
                        }

                        worker.ReportProgress(progress, string.Format("Updating Processor Target - {0} ({1}/{2})", data.TargetProcessor, number, total));
                        callbackCnt++;
                    }

                    if (last)
                    {
                        Thread.Sleep(100);
                        break;
                    }

                    timeout.Restart();
                }
                else if (first)
                {
                    // While waiting for the first answer, reads are spaced 100 ms apart; later
                    // mismatched replies are read again at once.
                    Thread.Sleep(100);
                }

                if (timeout.ElapsedMilliseconds > 5000)
                {
                    worker.ReportProgress(0, "Communications Timeout");
                    timeout.Stop();
                    s.Stop();
                    return false;
                }
            }

            // The loop ends as soon as the last block moves outputAddress past HighAddress, so the
            // reply to that block is not read.
            Thread.Sleep(100);

            s.Stop();
            worker.ReportProgress(100, $"Data sent successfully. ({s.Elapsed:hh\\:mm\\:ss})");
            return true;
        }  // End SendData

        private uint ReadReport(HIDDev hidDevice, byte[] inputReport, bool debug)
        {
            int reportLength = inputReport.Length;
            hidDevice.Read(inputReport);

            uint temp = 0;
            // Byte 0 is skipped and bytes 1 to 4 are folded big-endian, so a read of 00 00 00 00
            // 02 gives 2; a buffer longer than 5 bytes would shift the first bytes out of the
            // 32-bit value.
            for (int i = 1; i < reportLength; i++)
            {
                temp <<= 8;
                temp += inputReport[i];
            }

            // Counts reads for the current entry, since SendData resets TestVal to 0.
            flash.TestVal++;
            if (debug)
            {
                worker.ReportProgress(0, new ProgressReport("Report", string.Format("{0} {1}", temp.ToString("X8"), reportLength)));
                worker.ReportProgress(0, new ProgressReport("Reads", flash.TestVal.ToString()));
            }

            return temp;
        }


        private void WriteReport(HIDDev hidDevice, byte[] report_buffer, int sleepTime_ms)
        {
            // Report ID byte must be zero
            outputReport[0] = 0;
            // The whole source buffer is copied after the ID byte, so it must be 64 bytes or
            // fewer.
            Array.Copy(report_buffer, 0, outputReport, 1, report_buffer.Length);

            hidDevice.Write(outputReport);

            // This can be used to control how fast reports are written to the device
            if(sleepTime_ms > 0)
            {
                Thread.Sleep(sleepTime_ms);
            }
        }
    }
}
