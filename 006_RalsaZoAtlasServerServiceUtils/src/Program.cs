/*
 * The entry point does all of its work through the CommandLineProcess constructor, then reports
 * the errors it collected.
 */
using RalsaZo.Atlas.Common.PCL;
using System;

namespace RalsaZo.Atlas.ServerServiceUtils
{
    class Program
    {
        private static AtlasLogger Logger { get; } = new AtlasLogger(null);

        static void Main(string[] args)
        {
            Console.Title = "Processing - Please Wait...";
            var program = new CommandLineProcess(args);
            if (!program.ErrorMsg.Length.Equals(0))
                Console.WriteLine("Error: {0}", program.ErrorMsg);

            // The exit code is the length of the error text, so it is 0 only when nothing was
            // recorded; a 42-character message gives 42.
            Environment.ExitCode = program.ErrorMsg.Length;
        }
    }
}
