using System;
using System.IO;

namespace StdLib.Tests
{
    /// <summary>Base of the test classes that work in a temporary folder of their own (m_sDir), removed afterwards.</summary>
    public abstract class TempFolderTests : IDisposable
    {
        /// <summary>
        /// The N-format Guid gives every instance a distinct folder, so test classes never share
        /// files.
        /// </summary>
        protected readonly string m_sDir = Path.Combine(Path.GetTempPath(), "StdLibTests" + Guid.NewGuid().ToString("N"));

        protected TempFolderTests() { Directory.CreateDirectory(m_sDir); }
        /// <summary>
        /// Recursive, so files left behind by a test go too.
        /// </summary>
        public void Dispose() { Directory.Delete(m_sDir, true); }
    }
}
