/*
 * Runs a firmware flash from a Windows form. Clicking Flash starts the BackgroundWorker with the
 * typed file name, and worker_DoWork hands the form and worker to a FlashHIDDev programmer on the
 * worker thread. ProcessFile parses an Intel HEX file into ProcessorDataList, one ProcessorData
 * per image closed by an end-of-file record. Progress comes back through ReportProgress: a
 * ProgressReport fills the debug text box of that name, and any other state moves the bar and
 * status line. SetBusy keeps Flash and Browse disabled from the click until RunWorkerCompleted, so
 * only one run exists at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Flash
{
    /// <summary>
    /// The flashing window. Its worker runs an IFlashProgrammer, which reads the firmware file
    /// through ProcessFile and reports its messages and debug fields back through ProgressChanged.
    /// </summary>
    public partial class Flash : Form
    {
        // One debug field for each ProgressReport Type, named as that Type.
        private static readonly string[] DebugFields =
        {
            "VID", "PID", "InputLength", "OutputLength", "First", "Last",
            "LowAddressTextBox", "HighAddressTextBox", "AddressTextBox", "ExpectedBuffer", "Report", "Reads"
        };

        public Flash()
        {
            InitializeComponent();

            for (int i = 0; i < DebugFields.Length; i++)
            {
                // Lays the fields out in two columns of six rows; for example, field 7
                // (HighAddressTextBox) lands at x = 220, y = 26, with its box 110 px further
                // right.
                int x = (i / 6) * 220, y = (i % 6) * 26;
                // The label drops "TextBox", so "LowAddressTextBox" shows as "LowAddress".
                debugPanel.Controls.Add(new Label { Text = DebugFields[i].Replace("TextBox", ""), Location = new Point(x, y + 3), AutoSize = true });
                // The box is named after the field, so worker_ProgressChanged can reach it with
                // debugPanel.Controls[report.Type].
                debugPanel.Controls.Add(new TextBox { Name = DebugFields[i], ReadOnly = true, Location = new Point(x + 110, y), Width = 100 });
            }
            // Applies the unchecked starting state, which hides the panel and shrinks the window
            // to end at debugPanel.Top (134 px).
            debugCheckBox_CheckedChanged(this, EventArgs.Empty);
        }

        public bool Debug => debugCheckBox.Checked;

        public bool LastTime { get; set; }

        public int TestVal { get; set; }

        /// <summary>
        /// Cleared at the start of every ProcessFile call; a file refused part-way through can
        /// leave earlier images in it.
        /// </summary>
        public List<ProcessorData> ProcessorDataList { get; } = new List<ProcessorData>();

        /// <summary>
        /// Reporting 0 percent also resets the bar; the sleep blocks the calling thread, so on the
        /// UI thread it would freeze the window for a second.
        /// </summary>
        public void WaitForBootLoader(BackgroundWorker worker)
        {
            worker.ReportProgress(0, "Waiting for boot loader");
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Reads an Intel HEX file into ProcessorDataList. Each end-of-file record closes one image,
        /// and the n-th image goes to processor n. False for a file that is refused.
        /// </summary>
        public bool ProcessFile(BackgroundWorker worker, string fileName)
        {
            ProcessorDataList.Clear();
            ProcessorData data = new ProcessorData();
            // Set by the latest 02 or 04 record and reset at each end-of-file, so every image
            // starts at base 0.
            long baseAddress = 0;

            // Blank lines and surrounding whitespace are skipped; a missing file makes
            // ReadAllLines throw rather than return false.
            foreach (string line in File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0))
            {
                byte[] record = ParseRecord(line);
                if (record == null)
                {
                    return false;
                }

                // Example: after an 04 record with data 00 01 the base is 0x10000, so a data
                // record at offset 0x0010 lands at 0x10010.
                long address = baseAddress + ((record[1] << 8) | record[2]);
                long value = 0;
                // Big-endian value of the data bytes; only types 02 and 04 use it.
                for (int i = 0; i < record[0]; i++)
                {
                    value = (value << 8) | record[4 + i];
                }

                switch (record[3])
                {
                    case 0x00:
                        for (int i = 0; i < record[0]; i++, address++)
                        {
                            // A single byte beyond the Target buffer refuses the whole file.
                            if (address >= data.Target.Length)
                            {
                                return false;
                            }
                            data.Target[address] = record[4 + i];
                            // Tracks the lowest and highest address written in the current image.
                            data.LowAddress = Math.Min(data.LowAddress, (uint)address);
                            data.HighAddress = Math.Max(data.HighAddress, (uint)address);
                        }
                        break;
                    case 0x01:
                        // An empty image is dropped but still uses up a processor number, so
                        // images "data, empty, data" map to processors 0 and 2.
                        if (!data.IsEmpty)
                        {
                            data.FinishedLoad();
                            ProcessorDataList.Add(data);
                        }
                        data = new ProcessorData { TargetProcessor = data.TargetProcessor + 1 };
                        baseAddress = 0;
                        break;
                    case 0x02:
                        // Segment address: data 0x1000 gives base 0x10000.
                        baseAddress = value << 4;
                        break;
                    case 0x04:
                        // Upper linear address: data 0x0800 gives base 0x08000000.
                        baseAddress = value << 16;
                        break;
                    // Start-address records are accepted and ignored; any other type refuses the
                    // file.
                    case 0x03:
                    case 0x05:
                        break;
                    default:
                        return false;
                }
            }

            // Succeeds only if no data follows the last end-of-file record and at least one image
            // held data.
            return data.IsEmpty && ProcessorDataList.Count > 0;
        }

        // The record's bytes after the ':' (count, address, type, data, checksum), or null when the
        // line is not a valid record.
        private static byte[] ParseRecord(string line)
        {
            // Lines arrive non-empty, so line[0] exists; a ':' followed by pairs of hex digits
            // always has an odd length.
            if (line[0] != ':' || line.Length % 2 == 0)
            {
                return null;
            }

            // For example, ":00000001FF" (11 characters) yields 5 bytes.
            byte[] record = new byte[line.Length / 2];
            for (int i = 0; i < record.Length; i++)
            {
                if (!byte.TryParse(line.Substring(1 + 2 * i, 2), NumberStyles.AllowHexSpecifier, null, out record[i]))
                {
                    return null;
                }
            }

            // The length must equal count, address (2), type and checksum plus the count byte, and
            // all bytes must sum to 0 mod 256: 01 00 00 00 00 FE sums to 0xFF and is refused,
            // while FF in place of FE gives 0x100 and passes.
            return record.Length >= 5 && record.Length == 5 + record[0] && record.Sum(b => b) % 256 == 0 ? record : null;
        }

        private void browseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Firmware files (*.hex)|*.hex|All files (*.*)|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    fileTextBox.Text = dialog.FileName;
                }
            }
        }

        private void flashButton_Click(object sender, EventArgs e)
        {
            // Buttons are disabled before starting, because RunWorkerAsync throws while the worker
            // is still busy.
            SetBusy(true);
            worker.RunWorkerAsync(fileTextBox.Text);
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            // Only sets CancellationPending; the run stops wherever the programmer checks it, and
            // the buttons come back only in RunWorkerCompleted.
            worker.CancelAsync();
        }

        private void debugCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            debugPanel.Visible = debugCheckBox.Checked;
            // Checked gives 134 + 156 + 12 = 302, the designer's height; unchecked gives 134,
            // which cuts the panel off.
            ClientSize = new Size(ClientSize.Width, debugCheckBox.Checked ? debugPanel.Bottom + 12 : debugPanel.Top);
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; an exception thrown here ends the run and reaches
            // RunWorkerCompleted as e.Error.
            IFlashProgrammer programmer = new FlashHIDDev(this, worker, (string)e.Argument);
            programmer.FlashInstrument();
        }

        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Debug reports leave the bar and status alone and are written even while the panel is
            // hidden.
            if (e.UserState is ProgressReport report)
            {
                debugPanel.Controls[report.Type].Text = report.Message;
                return;
            }

            // The percentage must stay within the bar's 0 to 100 range, or the setter throws; an
            // empty or non-string state keeps the previous status text.
            progressBar.Value = e.ProgressPercentage;
            if (e.UserState is string message && message.Length > 0)
            {
                statusLabel.Text = message;
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs after success, failure or cancellation alike; e.Error and e.Cancelled are not
            // read, so the outcome shows only in the last status message.
            SetBusy(false);
        }

        private void SetBusy(bool busy)
        {
            flashButton.Enabled = browseButton.Enabled = !busy;
            cancelButton.Enabled = busy;
        }
    }
}
