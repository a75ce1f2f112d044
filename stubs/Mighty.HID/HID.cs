// Stand-in for the Mighty.HID library and for the boot loader device behind it; neither is on this
// machine. It holds only the members the Flash program calls. Browse lists one device, VID 0x103E
// PID 0x42E (none when the environment variable HID_STANDIN is "none"), and HIDDev speaks the
// boot loader's side of the protocol: it answers each 5-byte input report from what was written
// and saves each completed range to processor<N>-<start address>.bin in the current folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Mighty.HID
{
    public class HIDInfo
    {
        public ushort Vid { get; set; }
        public ushort Pid { get; set; }
        public string Product { get; set; }
    }

    public static class HIDBrowse
    {
        public static List<HIDInfo> Browse()
        {
            var devices = new List<HIDInfo>();
            if (Environment.GetEnvironmentVariable("HID_STANDIN") != "none")
            {
                devices.Add(new HIDInfo { Vid = 0x103E, Pid = 0x42E, Product = "Boot loader (stand-in)" });
            }
            return devices;
        }
    }

    public class HIDDev
    {
        private bool started;       // a header has been received in this session
        private bool rangeOpen;     // a header was received and not all of its bytes yet
        private bool ended;         // the closing all-0xFF report was received
        private uint reports, count, start;
        private int processor;
        private MemoryStream received;

        public bool Open(HIDInfo info)
        {
            started = rangeOpen = ended = false;
            return true;
        }

        public void Close()
        {
            ended = true;
        }

        /// <summary>Output report: byte 0 is the report ID, bytes 1-64 the payload.</summary>
        public void Write(byte[] report)
        {
            if (ended)
            {
                return;
            }
            if (rangeOpen)
            {
                reports++;
                int n = (int)Math.Min(64, count - received.Length);
                received.Write(report, 1, n);
                if (received.Length == count)
                {
                    rangeOpen = false;
                    string name = string.Format("processor{0}-{1:X8}.bin", processor, start);
                    File.WriteAllBytes(name, received.ToArray());
                    Console.WriteLine("Stand-in device: {0} bytes for processor {1} at {2:X8} saved to {3}", count, processor, start, name);
                }
                return;
            }
            if (Array.FindIndex(report, 1, b => b != 0xFF) < 0)
            {
                ended = true;
                return;
            }
            count = BigEndian(report, 61, 4);
            start = BigEndian(report, 57, 4);
            processor = (int)BigEndian(report, 55, 2);
            reports = 1;
            received = new MemoryStream();
            started = rangeOpen = true;
        }

        /// <summary>Input report: byte 0 is 0, bytes 1-4 the big-endian reply.</summary>
        public void Read(byte[] report)
        {
            Thread.Sleep(1);
            uint reply = !started ? 0xFFFFFFFF : rangeOpen ? reports : 0;
            report[0] = 0;
            for (int i = 1; i < 5; i++)
            {
                report[i] = (byte)(reply >> (8 * (4 - i)));
            }
        }

        private static uint BigEndian(byte[] report, int offset, int length)
        {
            uint value = 0;
            for (int i = offset; i < offset + length; i++)
            {
                value = (value << 8) | report[i];
            }
            return value;
        }
    }
}
