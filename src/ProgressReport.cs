/*
 * Pairs a debug field name such as "VID" with its text, sent as ReportProgress user state.
 */
using System;

namespace Flash
{
    public class ProgressReport
    {
        public string Type { get; set; }
        public string Message { get; set; }

        public ProgressReport(string type, string message)
        {
            Type = type;
            Message = message;
        }
    }
}
