/*
 * Runs external programs and keeps a shared text log of the runs in Output. Call starts a process
 * and blocks until it exits, and Launch starts one and returns at once. CallAsync starts a process
 * with redirected standard output and error, and returns a task that completes with the exit code
 * when the process exits. Call and CallAsync each write a numbered start line and a matching end
 * line, with the number taken from the shared Count. Output is replaced when each Call or
 * CallAsync begins, so it holds what has been written since the most recent one started.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace RalsaZo.Atlas.Common.Exe
{
    public static class CommandLine
    {
        /// <summary>
        /// Running number of calls, used to pair each start line with its end line in Output.
        /// </summary>
        private static int Count { get; set; }
        /// <summary>
        /// Guards appends to Output, because redirected output lines and the Exited event arrive on
        /// threads other than the caller's.
        /// </summary>
        private static readonly object OutputLock = new object();
        public static StringBuilder Output { get; private set; }

        /// <summary>
        /// Execute a program from the commandline
        /// <param name="filename">Name of an executable program or data file to process.</param>
        /// <param name="arguments">Defines the input parameters for the process.</param>
        /// <param name="windowStyle">Defines what form the process takes during execution</param>
        /// </summary>
        public static int Call(string filename, string arguments, ProcessWindowStyle windowStyle = ProcessWindowStyle.Hidden)
        {
            Process process = new Process
                                  {
                                      StartInfo =
                                          {
                                              FileName = "\"" +filename+ "\"", // surround filename with "", just in case it contains spaces
                                              Arguments = arguments,
                                              WindowStyle = windowStyle,
                                          }
                                  };

            Output = new StringBuilder();
            process.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);           
            // Count is incremented here and read again for the end line, so both lines carry the
            // same number, for example "3:=> start" and "3:=> end".
            Output.AppendLine($"{++Count}:=> start {DateTime.Now} {process.StartInfo.FileName} {process.StartInfo.Arguments}");

            process.Start();

            process.WaitForExit();


            Output.AppendLine($"{Count}:=> end {DateTime.Now}");

            // The exit code is read before Dispose releases the process handle.
            int exitCode = process.ExitCode;
            process.Dispose();
            return exitCode;
        }

        public static void Launch(string filename, string arguments = "")
        {
            Process process = new Process
            {
                StartInfo =
                                          {
                                              FileName = "\"" +filename+ "\"", // surround filename with "", just in case it contains spaces
                                              Arguments = arguments,
                                              WindowStyle = ProcessWindowStyle.Normal,
                                          }
            };

            process.Start();
            // Dispose releases only this object's handle; the started program keeps running and
            // its exit code is never collected.
            process.Dispose();

        }

        private static ProcessStartInfo StartInfo(string filename, string arguments, ProcessWindowStyle wondowStyle = ProcessWindowStyle.Hidden)
        {
            // Redirecting both streams requires UseShellExecute to be false, and CreateNoWindow
            // stops a console program from opening a window.
            return new ProcessStartInfo
                       {
                           FileName = "\"" +filename+ "\"", // surround filename with "", just in case it contains spaces
                           Arguments = arguments as string,
                           WindowStyle = ProcessWindowStyle.Hidden,
                           RedirectStandardOutput = true,
                           UseShellExecute = false,
                           CreateNoWindow = true,
                           RedirectStandardError = true

                       };
        }
        private static void OutputDataReceived(object sender, DataReceivedEventArgs outLine)
        {
            // Null Data marks the end of a stream and empty lines are dropped, so only text lines
            // reach Output.
            if (!String.IsNullOrEmpty(outLine.Data))
            {
                lock (OutputLock) Output.AppendLine(outLine.Data);
            }
        }

        #region Async

        public static async Task<int> CallAsync(string filename, string arguments)
        {
            Output = new StringBuilder();
            using (var process = new Process
                                     {
                                         StartInfo = StartInfo(filename, arguments), 
                                         EnableRaisingEvents = true
                                     })
            {
                // The using block disposes the process only after the awaited task has completed,
                // which is after the process has exited.
                return await CallAsync(process).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The task completes from the Exited event, which fires only because EnableRaisingEvents
        /// is set. The "end" line is written when the process exits.
        /// </summary>
        private static Task<int> CallAsync(Process process)
        {
            var tcs = new TaskCompletionSource<int>();
            int call;
            // Taken under the lock because concurrent calls may increment Count at the same time;
            // the local copy keeps this run's number for its end line.
            lock (OutputLock) call = ++Count;

            process.Exited += (s, ea) =>
            {
                lock (OutputLock) Output.AppendLine($"{call}:=> end {DateTime.Now}");
                tcs.SetResult(process.ExitCode);
            };
            process.OutputDataReceived += new DataReceivedEventHandler(OutputDataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(OutputDataReceived);

            lock (OutputLock) Output.AppendLine($"{call}:=> start {DateTime.Now} {process.StartInfo.FileName} {process.StartInfo.Arguments}");
            if (!process.Start())
            {
                throw new InvalidOperationException("Could not start process: " + process);
            }
            // Asynchronous reading has to begin after Start, and the redirected lines are raised
            // as events only once it has begun.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            return tcs.Task;
        }

        #endregion

    }
}
