/*
 * Checks file helpers and system utilities: content comparison of files, binary serialization
 * through SerializerWrapper, the fatal marker kept by ExceptionAux, and the lock-and-wait protocol
 * of SpinLockDoor across threads. File-based facts write into the folder m_sDir inherited from
 * TempFolderTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using StdLib.IOFiles;
using StdLib.Sys;
using Xunit;

namespace StdLib.Tests
{
    public class FilesAndSysTests : TempFolderTests
    {
        /// <summary>
        /// Writes the text under the given name in the temp folder and returns a FileInfo for the
        /// comparison.
        /// </summary>
        private FileInfo Write(string sName, string sText)
        {
            string sPath = Path.Combine(m_sDir, sName);
            File.WriteAllText(sPath, sText);
            return new FileInfo(sPath);
        }

        [Fact]
        public void FileEx_IsSameContent_ComparesLengthAndBytes()
        {
            Assert.True(FileEx.IsSameContent(Write("a", "hello"), Write("b", "hello")));
            // The two strings have equal length and differ only in one byte's case, while the next
            // pair differs in length; both compare as different.
            Assert.False(FileEx.IsSameContent(Write("c", "hello"), Write("d", "hellO")));
            Assert.False(FileEx.IsSameContent(Write("e", "hello"), Write("f", "hello!")));
        }

        [Fact]
        public void SerializerWrapper_RoundTripsThroughBinFile()
        {
            string sFile = Path.Combine(m_sDir, "data");
            // The file appears as the given path with ".bin" appended, and that full name is what
            // DeSerialize is given.
            SerializerWrapper.Serialize(sFile, new Dictionary<string, int> { { "x", 1 }, { "y", 2 } });
            Assert.True(File.Exists(sFile + ".bin"));
            Dictionary<string, int> oRead = (Dictionary<string, int>)SerializerWrapper.DeSerialize(sFile + ".bin");
            Assert.Equal(2, oRead["y"]);
            Exception oError = Assert.Throws<Exception>(() => SerializerWrapper.DeSerialize(Path.Combine(m_sDir, "missing")));
            Assert.Contains("when trying to deserialize", oError.Message);
            // A Thread cannot be serialized, so Serialize throws.
            Assert.Throws<Exception>(() => SerializerWrapper.Serialize(sFile, new Thread(() => { })));
            // A StringBuilder serializes, but reading it back is refused with an error naming its
            // type.
            SerializerWrapper.Serialize(sFile, new System.Text.StringBuilder("not a data type"));
            oError = Assert.Throws<Exception>(() => SerializerWrapper.DeSerialize(sFile));
            Assert.Contains("System.Text.StringBuilder", oError.Message);
        }

        [Fact]
        public void ExceptionAux_MarksFatality()
        {
            Exception e = new Exception("x");
            Assert.False(ExceptionAux.IsFatal(e));
            // SetFatal returns the same exception, so it can be used inline in a throw, and
            // SetNonFatal clears the mark again.
            Assert.Same(e, ExceptionAux.SetFatal(e));
            Assert.True(ExceptionAux.IsFatal(e));
            ExceptionAux.SetNonFatal(e);
            Assert.False(ExceptionAux.IsFatal(e));
            Assert.Equal("Fatal", ExceptionAux.FatalDataFieldName);
        }

        [Fact]
        public void SpinLockDoor_EnterDoorWaitsWhileLocked()
        {
            SpinLockDoor oDoor = new SpinLockDoor();
            // An unlocked door is entered at once even with a zero timeout. Unlock-when-pending
            // returns false because nobody is waiting.
            Assert.True(oDoor.EnterDoor(TimeSpan.Zero, false));
            Assert.False(oDoor.TurnUnlockOnlyWhenEnterDoorPending());

            bool bLockSeen = false;
            // The thread blocks in WaitTillLocked until TurnLock runs. A second TurnLock on a
            // locked door still returns true.
            Thread oLocker = new Thread(() => { oDoor.WaitTillLocked(); bLockSeen = true; });
            oLocker.Start();
            Assert.True(oDoor.TurnLock());
            Assert.True(oDoor.TurnLock());
            oLocker.Join();
            Assert.True(bLockSeen);

            // While locked, EnterDoor gives up after 50 ms and returns false.
            Assert.False(oDoor.EnterDoor(TimeSpan.FromMilliseconds(50), false));

            bool bUrgentSeen = false;
            // Entering with the urgent argument true raises UrgentFlag while it waits. The helper
            // spins on that flag, sees the pending entry, and unlocks. TurnLock then returns
            // false, and the final TurnUnlock leaves the door open.
            Thread oUnlocker = new Thread(() =>
            {
                while (!oDoor.UrgentFlag) Thread.Sleep(1);
                bUrgentSeen = true;
                Assert.True(oDoor.TurnUnlockOnlyWhenEnterDoorPending());
                Assert.False(oDoor.TurnLock());
                oDoor.TurnUnlock();
            });
            oUnlocker.Start();
            DateTime oStart = DateTime.UtcNow;
            Assert.True(oDoor.EnterDoor(TimeSpan.FromSeconds(10), true));
            oUnlocker.Join();
            Assert.True(bUrgentSeen);
            // The flag is cleared once the entry succeeds, well inside the 10 s allowed.
            Assert.False(oDoor.UrgentFlag);
            Assert.True(DateTime.UtcNow - oStart < TimeSpan.FromSeconds(5));
            Assert.True(oDoor.EnterDoor(TimeSpan.Zero, false));

            // Unlocking an already unlocked door throws, and so does a negative argument.
            Assert.Throws<Exception>(() => oDoor.TurnUnlock());
            Assert.Throws<Exception>(() => oDoor.TurnUnlock(-1));
        }
    }
}
