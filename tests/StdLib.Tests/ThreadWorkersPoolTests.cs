/*
 * Tests that ThreadWorkersPool runs one haul per thread, all at the same time, that AbortHaul
 * reaches every running haul, and which inputs it refuses. Each Haul counts itself in a shared
 * static counter and waits until three hauls are running. It then waits for its abort flag, with
 * both waits capped at five seconds from the start.
 */
using System;
using System.Linq;
using System.Threading;
using StdLib.Sys;
using Xunit;

namespace StdLib.Tests
{
    public class ThreadWorkersPoolTests
    {
        private class Haul : IWorkerHaul
        {
            public static int s_iRunning;
            public int m_iThreadId;
            public int m_iMaxRunningSeen;
            public volatile bool m_bAbort;
            public void HaulWorkerFunction()
            {
                m_iThreadId = Thread.CurrentThread.ManagedThreadId;
                Interlocked.Increment(ref s_iRunning);
                DateTime oEnd = DateTime.UtcNow.AddSeconds(5);
                while (Volatile.Read(ref s_iRunning) < 3 && DateTime.UtcNow < oEnd)
                    Thread.Sleep(1);
                m_iMaxRunningSeen = Volatile.Read(ref s_iRunning);
                while (!m_bAbort && DateTime.UtcNow < oEnd)
                    Thread.Sleep(1);
            }
            public void SetAbortFlag(bool bFlag) { m_bAbort = bFlag; }
        }

        [Fact]
        public void ExecuteWorkersHaul_RunsHaulsAtOnceOnOwnThreads_AndAbortHaulReachesThem()
        {
            ThreadWorkersPool oPool = new ThreadWorkersPool(3);
            Haul[] aoHauls = { new Haul(), new Haul(), new Haul() };
            // The counter is static and shared between runs, so it is reset first.
            Haul.s_iRunning = 0;
            // Aborts only after all three hauls are running.
            Thread oAborter = new Thread(() => { while (Volatile.Read(ref Haul.s_iRunning) < 3) Thread.Sleep(1); oPool.AbortHaul(); });
            oAborter.Start();
            DateTime oStart = DateTime.UtcNow;
            oPool.ExecuteWorkersHaul(aoHauls);
            oAborter.Join();
            // Finishing well under the five-second cap shows the hauls stopped on the abort flag,
            // not on the timeout.
            Assert.True(DateTime.UtcNow - oStart < TimeSpan.FromSeconds(4));
            foreach (Haul oHaul in aoHauls)
            {
                Assert.Equal(3, oHaul.m_iMaxRunningSeen);
                Assert.True(oHaul.m_bAbort);
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, oHaul.m_iThreadId);
            }
            Assert.Equal(3, new[] { aoHauls[0].m_iThreadId, aoHauls[1].m_iThreadId, aoHauls[2].m_iThreadId }.Distinct().Count());
        }

        [Fact]
        public void ExecuteWorkersHaul_RefusesWrongHauls()
        {
            ThreadWorkersPool oPool = new ThreadWorkersPool(2);
            // A two-thread pool refuses a single haul and a null haul. More than 64 threads are
            // refused, and 0 means one thread per processor.
            Assert.Throws<Exception>(() => oPool.ExecuteWorkersHaul(new IWorkerHaul[] { new Haul() }));
            Assert.Throws<Exception>(() => oPool.ExecuteWorkersHaul(new IWorkerHaul[] { new Haul(), null }));
            Assert.Throws<Exception>(() => new ThreadWorkersPool(65));
            Assert.Equal(Environment.ProcessorCount, new ThreadWorkersPool(0).NumThreads);
        }
    }
}
