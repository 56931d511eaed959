using System;
using System.IO;
using Xunit;

namespace RalsaZo.Atlas.Tests
{
    /// <summary>
    /// Base of the tests that use AtlasFile's storage: its roots (APPDATA, ProgramData) point at a new
    /// folder, _root, for each test and back after it; the collection keeps other users of them from
    /// running alongside.
    /// </summary>
    [Collection("AtlasFile")]
    public abstract class AtlasFileTest : IDisposable
    {
        protected readonly string _root = Path.Combine(Path.GetTempPath(), "atlas-test-" + Guid.NewGuid().ToString("N"));
        private readonly string _appData = Environment.GetEnvironmentVariable("APPDATA");
        private readonly string _programData = Environment.GetEnvironmentVariable("ProgramData");

        protected AtlasFileTest()
        {
            Environment.SetEnvironmentVariable("APPDATA", Path.Combine(_root, "appdata"));
            Environment.SetEnvironmentVariable("ProgramData", Path.Combine(_root, "common"));
        }

        public virtual void Dispose()
        {
            Environment.SetEnvironmentVariable("APPDATA", _appData);
            Environment.SetEnvironmentVariable("ProgramData", _programData);
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }
    }
}
