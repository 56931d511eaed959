/*
 * Holds the errors and warnings of an execution status as log-item lists for a dialog that can
 * expand or collapse message lines, copy the text or save it to a file. The constructor copies the
 * status messages into two lists, and AllMessages exposes both as one bindable collection, with
 * errors first. The expand, collapse and toggle commands share one line count, which each applies
 * to every message through Split.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RalsaZo.Atlas.Common.PCL.Batch;
using RalsaZo.Atlas.Controls.MVM.Uploads.Result;

namespace RalsaZo.Atlas.Controls.MVM.Batch.ViewModel.Runtime
{
    public class BatchStatusDialogViewModel : ViewModelBase
    {
        public BatchStatusDialogViewModel(IAtlasController atlas, ExecutionStatus status)
        {
            Atlas = atlas;
            Status = status;

            ErrorMessages = new List<LogItemMessage>();
            WarningMessages = new List<LogItemMessage>();
            // Fills the lists before AllMessages wraps them; the containers reference these same
            // list objects.
            Update();

            AllMessages = new CompositeCollection();
            AllMessages.Add(new CollectionContainer() { Collection = ErrorMessages });
            AllMessages.Add(new CollectionContainer() { Collection = WarningMessages });

        }

        /// <summary>
        /// Line count that the expand and collapse commands apply to every message; it starts at 0.
        /// </summary>
        private int NumLinesToShow { get; set; }

        private void Update()
        {
            ErrorMessages.Clear();
            WarningMessages.Clear();
                
            // Each status message becomes one log item of the matching type, in the order the
            // status holds them.
            ErrorMessages.AddRange(Status.ErrorMessages.Select(msg => new LogItemMessage(LogMessageType.Error, msg, 0)));
            WarningMessages.AddRange(Status.WarningMessages.Select(msg => new LogItemMessage(LogMessageType.Warning, msg, 0)));
        }

        public RelayCommand ExpandCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // Clamps to the longest message before adding one, so repeated clicks stop
                    // growing the count: with the longest message at 4 lines, the count settles at
                    // 5.
                    NumLinesToShow = Math.Min(NumLinesToShow,
                        GetAllMessages().Max(m => m.Lines.Count));
                    NumLinesToShow++;

                    foreach (LogItemMessage message in GetAllMessages())
                    {
                        message.Split(NumLinesToShow);
                    }
                });
            }
        }

        public RelayCommand CollapseCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    NumLinesToShow = Math.Min(NumLinesToShow,
                        GetAllMessages().Max(m => m.Lines.Count));
                    // Same clamp, then steps down by one but never below 0: from 5, with a 4-line
                    // longest message, the count goes to 3.
                    NumLinesToShow = NumLinesToShow == 0 ? 0 : NumLinesToShow - 1;

                    foreach (LogItemMessage line in GetAllMessages())
                    {
                        line.Split(NumLinesToShow);
                    }
                });
            }
        }

        public RelayCommand ToggleExpandCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    int? lines;
                    // The first toggle expands, because IsExpandedLast starts false. It passes
                    // null to Split and sets the count to the longest message, so later Collapse
                    // clicks step down from there. The next toggle collapses to 0.
                    if (IsExpandedLast)
                    {
                        lines = 0;
                        NumLinesToShow = 0;
                    }
                    else
                    {
                        lines = null;
                        NumLinesToShow = GetAllMessages().Max(line => line.Lines.Count);
                    }

                    foreach (LogItemMessage message in GetAllMessages())
                    {
                        message.Split(lines);
                    }

                    IsExpandedLast = !IsExpandedLast;
                });
            }
        }

        public bool HasWarningsAndErrors => ErrorMessages.Any() && WarningMessages.Any();

        public CompositeCollection AllMessages { get; set; }

        private IEnumerable<LogItemMessage> GetAllMessages()
        {
            return ErrorMessages.Concat(WarningMessages);
        }

        private IAtlasController Atlas { get; set; }

        public List<LogItemMessage> ErrorMessages { get; set; }

        public List<LogItemMessage> WarningMessages { get; set; }

        private ExecutionStatus Status { get; set; }

        public RelayCommand CopyCommand =>
            new(() =>
            {
                try
                {
                    Clipboard.SetText(MessageToString());
                }
                catch (Exception e)
                {
                    Atlas.ShowErrorMessage("Failed to copy", e);
                }
            });

        public RelayCommand ExportCommand =>
            new(() =>
            {
                try
                {
                    // Nothing is written when the save dialog returns null; an existing file is
                    // deleted and then written with the same text that Copy produces.
                    var file = Atlas.View.ShowSaveDialog("", "Text log|*.txt");
                    if (file != null)
                    {
                        if (file.Exists)
                        {
                            file.Delete();
                        }

                        File.WriteAllText(file.FullName, MessageToString());
                    }
                }
                catch (Exception e)
                {
                    Atlas.View.ShowErrorMessage("Failed to export", e);
                }
            });

        private string MessageToString()
        {
            // Writes a section for each non-empty list: a count header, the full messages
            // separated by a line of 80 '=' characters, then a blank line. Two errors and no
            // warnings give "Errors: 2", message 1, the separator line, then message 2.
            StringBuilder builder = new StringBuilder();
            if (ErrorMessages.Any())
            {
                builder.AppendLine($"Errors: {ErrorMessages.Count}");
                builder.AppendLine(string.Join($"\r\n{new string('=', 80)}\r\n",
                    ErrorMessages.Select(e => e.FullMessage)));
                builder.AppendLine();
            }

            if (WarningMessages.Any())
            {
                builder.AppendLine($"Warnings: {WarningMessages.Count}");
                builder.AppendLine(string.Join($"\r\n{new string('=', 80)}\r\n",
                    WarningMessages.Select(e => e.FullMessage)));
                builder.AppendLine();
            }

            return builder.ToString();
        }

        public static BatchStatusDialogViewModel Sample => CreateSample(true, true);
        public static BatchStatusDialogViewModel SampleWarnings => CreateSample(false, true);
        public static BatchStatusDialogViewModel SampleErrors => CreateSample(true, false);

        /// <summary>
        /// Builds sample instances with a null controller: three errors and two warnings that share
        /// the same multi-line text, so the expand commands have several lines to step through.
        /// </summary>
        private static BatchStatusDialogViewModel CreateSample(bool hasErrors, bool hasWarnings)
        {
            var text =
                @"Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod
tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam,
quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo
consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse
cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non
proident, sunt in culpa qui officia deserunt mollit anim id est laborum.
";

            ExecutionStatus status = new();
            if (hasErrors)
            {
                status.ErrorMessages = new List<string> { "Error 1: " + text, "Error 2: " + text, "Error 3: " + text };
            }

            if (hasWarnings)
            {
                status.WarningMessages = new List<string> { "Warning 1: " + text, "Warning 2: " + text };
            }

            BatchStatusDialogViewModel viewModel = new BatchStatusDialogViewModel(null, status);
            return viewModel;
        }

        private bool IsExpandedLast { get; set; }
    }
}
