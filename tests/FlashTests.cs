/*
 * Drives the real form end to end. Each test writes firmware.hex from Record and Image lines. It
 * then either presses Flash through the Flash helper and checks the status text and the
 * processor<N>-<address>.bin files HIDDev writes, or calls ProcessFile directly. The constructor
 * moves each test into its own empty temporary folder, and Dispose clears HID_STANDIN so a
 * no-device setting cannot leak into the next test. The helper pumps Windows messages on the test
 * thread, where the worker's progress and completion handlers run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The stand-in device reads HID_STANDIN and writes into the current folder, both shared by the process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Flash.Tests
{
    public class FlashTests : IDisposable
    {
        private readonly Flash form = new Flash();

        public FlashTests()
        {
            // xUnit builds a new instance for each test, so every test gets a fresh folder and its
            // *.bin checks see only its own output.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HID_STANDIN", null);
            form.Dispose();
        }

        private static string Record(int type, int address, params byte[] data)
        {
            // Count, big-endian 16-bit offset, then type.
            var bytes = new List<byte> { (byte)data.Length, (byte)(address >> 8), (byte)address, (byte)type };
            bytes.AddRange(data);
            // A two's-complement checksum makes the record sum to 0 mod 256: Record(1, 0) sums to
            // 1, so its checksum is 0xFF, giving ":00000001FF".
            bytes.Add((byte)-bytes.Sum(b => b));
            // BitConverter.ToString gives upper-case "00-00-00-01-FF"; dropping the dashes leaves
            // the record text.
            return ":" + BitConverter.ToString(bytes.ToArray()).Replace("-", "");
        }

        // An 04 record for the upper half of address, then data records of 16 bytes within that 64k.
        private static IEnumerable<string> Image(uint address, byte[] bytes)
        {
            // For example, 0x08000000 gives 04 data 08 00.
            yield return Record(4, 0, (byte)(address >> 24), (byte)(address >> 16));
            for (int i = 0; i < bytes.Length; i += 16)
            {
                // Offsets keep only the low 16 bits, so an image must not cross a 64k boundary.
                yield return Record(0, (int)(address + i) & 0xFFFF, bytes.Skip(i).Take(16).ToArray());
            }
        }

        private static readonly string EndOfFile = Record(1, 0);

        /// <summary>
        /// Seeds shift the i * 7 pattern, so images built from different seeds differ.
        /// </summary>
        private static byte[] Bytes(int count, int seed) => Enumerable.Range(seed, count).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// Searches nested controls too, which reaches the debug boxes inside debugPanel by field
        /// name; it throws if no control matches.
        /// </summary>
        private Control Find(string name) => form.Controls.Find(name, true)[0];

        // Writes the file, fills the file box, presses Flash and pumps events until the buttons are
        // enabled again; with cancel, presses Cancel once the first range has started.
        private string Flash(IEnumerable<string> lines, bool debug = false, bool cancel = false)
        {
            // BackgroundWorker captures the current SynchronizationContext in RunWorkerAsync;
            // without this one, ProgressChanged and RunWorkerCompleted would be raised on
            // thread-pool threads instead of this one.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            File.WriteAllLines("firmware.hex", lines);
            form.Show();
            Find("fileTextBox").Text = "firmware.hex";
            ((CheckBox)Find("debugCheckBox")).Checked = debug;
            ((Button)Find("flashButton")).PerformClick();
            Stopwatch time = Stopwatch.StartNew();
            // Flash is re-enabled only by RunWorkerCompleted, so this waits for the run to end;
            // after 60 s it gives up and returns whatever status is shown.
            while (!Find("flashButton").Enabled && time.Elapsed.TotalSeconds < 60)
            {
                // Cancel may be pressed on several passes until the run ends.
                if (cancel && Find("statusLabel").Text.StartsWith("Updating"))
                {
                    ((Button)Find("cancelButton")).PerformClick();
                }
                // Runs the queued progress and completion handlers.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return Find("statusLabel").Text;
        }

        [Fact]
        public void FlashSendsEachImageToItsProcessor()
        {
            // 300 bytes form processor 0's image; 40 bytes at 0 and 52 at 0xC400 form processor
            // 1's image.
            byte[] first = Bytes(300, 1), low = Bytes(40, 2), high = Bytes(52, 3);
            string status = Flash(Image(0x08000000, first).Append(EndOfFile)
                .Concat(Image(0, low)).Concat(Image(0xC400, high)).Append(EndOfFile), debug: true);

            Assert.StartsWith("Data sent successfully", status);
            Assert.Equal(100, ((ProgressBar)Find("progressBar")).Value);
            // With debug on, the VID box shows the VID that Browse reports.
            Assert.Equal("103E", Find("VID").Text);
            Assert.Equal(first, File.ReadAllBytes("processor0-08000000.bin"));
            // The second image is expected as one range from 0 to 0xC400 + 52, with the gap
            // between its two parts filled with 0xFF.
            byte[] second = Enumerable.Repeat((byte)0xFF, 0xC400 + high.Length).ToArray();
            low.CopyTo(second, 0);
            high.CopyTo(second, 0xC400);
            Assert.Equal(second, File.ReadAllBytes("processor1-00000000.bin"));
        }

        [Fact]
        public void RangesOf65BytesAndOneByteArriveWhole()
        {
            // 65 bytes need two 64-byte payloads, the second carrying one byte; the 1-byte image
            // is the smallest range.
            byte[] range = Bytes(65, 4);
            string status = Flash(Image(0, range).Append(EndOfFile).Concat(Image(0x08000000, new byte[] { 0x5A })).Append(EndOfFile));

            Assert.StartsWith("Data sent successfully", status);
            Assert.Equal(range, File.ReadAllBytes("processor0-00000000.bin"));
            Assert.Equal(new byte[] { 0x5A }, File.ReadAllBytes("processor1-08000000.bin"));
        }

        [Fact]
        public void BadChecksumSendsNothing()
        {
            // Bytes 01 00 00 00 00 FE sum to 0xFF, so the first line is refused before any range
            // starts.
            string status = Flash(new[] { ":0100000000FE", EndOfFile });

            Assert.Equal("Error processing firmware file - Please check the file and try again.", status);
            Assert.Empty(Directory.GetFiles(".", "*.bin"));
        }

        [Fact]
        public void NoDeviceIsReported()
        {
            // Browse then returns no devices.
            Environment.SetEnvironmentVariable("HID_STANDIN", "none");

            Assert.Equal("No Device Found - Check Device is in Flash Mode", Flash(Image(0, Bytes(16, 5)).Append(EndOfFile)));
        }

        [Fact]
        public void CancelStopsTheFlash()
        {
            // 0x10000 bytes make 4096 data records, long enough to cancel mid-range; HIDDev saves
            // a file only when a range completes, so no .bin file should exist.
            Assert.Equal("Operation cancelled by user.", Flash(Image(0, Bytes(0x10000, 6)).Append(EndOfFile), cancel: true));
            Assert.Empty(Directory.GetFiles(".", "*.bin"));
        }

        [Fact]
        public void ProcessFileNumbersImagesPastAnEmptyOneAndFollowsExtendedAddresses()
        {
            // Three images with an empty middle one; the 04 data 0x0001 and the 02 data 0x1000
            // both give base 0x10000.
            File.WriteAllLines("firmware.hex", new[]
            {
                Record(4, 0, 0x00, 0x01), Record(0, 0x0010, 0xAA, 0xBB), EndOfFile,
                EndOfFile,
                Record(2, 0, 0x10, 0x00), Record(0, 0x0005, 0xCC), EndOfFile,
            });

            // ProcessFile never reads its worker argument, so null is enough here.
            Assert.True(form.ProcessFile(null, "firmware.hex"));
            // The empty image still takes number 1.
            Assert.Equal(new[] { 0, 2 }, form.ProcessorDataList.Select(d => d.TargetProcessor));
            ProcessorData first = form.ProcessorDataList[0], second = form.ProcessorDataList[1];
            Assert.Equal(new uint[] { 0x10010, 0x10011, 0x10005, 0x10005 }, new[] { first.LowAddress, first.HighAddress, second.LowAddress, second.HighAddress });
            // Target is expected to start at each image's LowAddress once loaded, not at address
            // 0.
            Assert.Equal(new byte[] { 0xAA, 0xBB, 0xCC }, new[] { first.Target[0], first.Target[1], second.Target[0] });
        }

        /// <summary>
        /// Wrong length is count 02 with one data byte; ":020000040900F1" sets base 0x09000000,
        /// past Target; trailing data leaves an image unclosed; a lone end-of-file yields no image.
        /// </summary>
        [Theory]
        [InlineData("0100000000FF", ":00000001FF")]                   // no ':'
        [InlineData(":01000000G0FF", ":00000001FF")]                  // bad hex
        [InlineData(":0200000000FE", ":00000001FF")]                  // wrong length
        [InlineData(":0100000000FE", ":00000001FF")]                  // bad checksum
        [InlineData(":020000040900F1", ":0100000000FF", ":00000001FF")] // address past the Target buffer
        [InlineData(":0100000000FF", ":00000001FF", ":0100000000FF")]   // data after the last end of file
        [InlineData(":00000001FF")]                                    // no data
        public void ProcessFileRefuses(params string[] lines)
        {
            File.WriteAllLines("firmware.hex", lines);

            Assert.False(form.ProcessFile(null, "firmware.hex"));
        }
    }
}
