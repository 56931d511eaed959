/*
 * Holds one log message for the result screen, split into a header line and the lines that follow
 * it, with an optional limit on how many following lines are kept.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;

namespace RalsaZo.Atlas.Controls.MVM.Uploads.Result
{
    public class LogItemMessage : ViewModelBase
    {
        public LogItemMessage(LogMessageType type, string fullMessage, int? initialLines)
        {
            Type = type;
            FullMessage = fullMessage;
            Lines = new ObservableCollection<string>();
            Split(initialLines);
        }

        public string Header { get; set; }

        /// <summary>
        /// Splits on CRLF, CR and LF and drops empty entries. The first line becomes Header and the
        /// rest, up to numLines, fill Lines. For example, a message with lines "Failed", "Row 2"
        /// and "Row 5" and numLines 1 gives Header "Failed" and Lines holding only "Row 2". A null
        /// numLines keeps every line and 0 keeps none.
        /// </summary>
        public void Split(int? numLines = null)
        {
            Lines.Clear();
            // On a null or empty message, Lines stays empty and Header keeps whatever value it had
            // before.
            if (!string.IsNullOrEmpty(FullMessage))
            {
                var lines = FullMessage.Split(new [] { Environment.NewLine, "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (lines.Any())
                {
                    Header = lines.First();
                    var splitLines = lines.Skip(1);
                    if (numLines.HasValue) splitLines = splitLines.Take(numLines.Value);
                    Lines.AddRange(splitLines);
                }
            }
        }

        public string FullMessage { get; set; }
        public LogMessageType Type { get; set; }
        public ObservableCollection<string> Lines { get; set; }

        public override string ToString()
        {
            return $"{Type}: {FullMessage}";
        }
    }
}
