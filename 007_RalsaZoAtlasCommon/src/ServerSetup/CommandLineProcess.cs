using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RalsaZo.Atlas.Common
{
    /// <summary>
    /// Base of a command-line program: each argument is a command ("name") or a setting
    /// ("name=value"); errors are collected in ErrorMsg. The commands the base knows
    /// (setupiniwrite[=file], cacheclear) run when the derived class calls ArgumentsProcess.
    /// </summary>
    public abstract class CommandLineProcess
    {
        protected CommandLineProcess(IEnumerable<string> arguments)
        {
            Arguments = arguments.Select(argument => new CommandLineArgument(argument)).ToList();
        }

        protected List<CommandLineArgument> Arguments { get; }

        public StringBuilder ErrorMsg { get; } = new StringBuilder();

        /// <summary>
        /// Runs the base commands in their command-line order; called once the derived class has
        /// loaded the configuration they work on.
        /// </summary>
        protected void ArgumentsProcess()
        {
            foreach (var argument in Arguments)
            {
                switch (argument.Parameter[0])
                {
                    case "setupiniwrite":
                        SetupIniWrite(argument.Parameter.Length.Equals(2) ? argument.Parameter[1] : null);
                        break;
                    case "cacheclear":
                        if (argument.Parameter.Length.Equals(1)) CacheClear();
                        break;
                }
            }
        }

        protected virtual void SetupIniRead(string filename)
        {
        }

        protected virtual void SetupIniWrite(string iniFilename = null)
        {
        }

        protected virtual void CacheClear()
        {
        }
    }

    /// <summary>
    /// One command-line argument: Parameter holds the name, and the value when there is one.
    /// </summary>
    public class CommandLineArgument
    {
        private readonly string _argument;

        public CommandLineArgument(string argument)
        {
            _argument = argument;
            Parameter = argument.Split(new[] { '=' }, 2);
        }

        public string[] Parameter { get; }

        public override string ToString() => _argument;
    }
}
