/*
 * Runs a fixed set of worker threads, each permanently bound to a shell object into which the
 * caller's hauls are plugged for one run. ExecuteWorkersHaul holds lock(this), loads one haul per
 * thread into the shells, calls ThreadWorker.StartAllAndWaitToFinishHaul, and then empties the
 * shells. AbortHaul does not take that lock while it sets the abort flags. It then waits on
 * lock(this), so its volatile flag stays set until any run in progress has returned.
 */
using System;

namespace StdLib.Sys {
	public class ThreadWorkersPool {
		private const int mc_iMaxNumThreads = 64;
		private WorkerHaulShell[] m_aoWorkerHauls;
		private ThreadWorker[] m_aoThreadWorkers;
		public int NumThreads { get { return m_aoThreadWorkers.Length; } }
		private class WorkerHaulShell : IWorkerHaul {
			public IWorkerHaul m_oActualWorker;   //NB: *NOT* marked as volatile
			public void HaulWorkerFunction() {
				// The field is read once into a local, so a concurrent reset to null between the
				// check and the call cannot cause a null dereference.
				IWorkerHaul oActualWorker = m_oActualWorker;
				if (oActualWorker != null)
					oActualWorker.HaulWorkerFunction();
			}
			public void SetAbortFlag( bool bFlag ) {
				IWorkerHaul oActualWorker = m_oActualWorker;
				if (oActualWorker != null)
					oActualWorker.SetAbortFlag( bFlag );
			}
		}
		public ThreadWorkersPool( int iNumWorkerThreads ) {
			if (iNumWorkerThreads < 0 || iNumWorkerThreads > mc_iMaxNumThreads)
				throw new System.Exception( "Invalid number of threads [" + iNumWorkerThreads.ToString() + "] to create thread-pool." );
			// Zero threads means ThreadWorker.NumCPU threads, so the accepted input range is 0 to
			// 64.
			m_aoWorkerHauls = new WorkerHaulShell[ iNumWorkerThreads > 0 ? iNumWorkerThreads : ThreadWorker.NumCPU ];
			m_aoThreadWorkers = new ThreadWorker[ m_aoWorkerHauls.Length ];
			for (int i = 0; i < m_aoWorkerHauls.Length; i++) {
				m_aoWorkerHauls[i] = new WorkerHaulShell();
				m_aoThreadWorkers[i] = new ThreadWorker( m_aoWorkerHauls[i] );
			}
		}
		public void ExecuteWorkersHaul( IWorkerHaul[] aoWorkerHauls ) {
			lock (this) {
				if (m_bAbortInProgress)
					return;
				if (aoWorkerHauls == null)
					throw new System.Exception( "Can't set Worker-Hauls for the thread pool: supplied worker-haul array is null." );
				for (int i = 0; i < aoWorkerHauls.Length; i++)
					if (aoWorkerHauls[i] == null)
						throw new System.Exception( "Can't set Worker-Hauls for the thread pool: supplied worker-haul(s) is null." );
				// The caller must supply exactly one haul per pool thread.
				if (aoWorkerHauls.Length != m_aoWorkerHauls.Length)
					throw new System.Exception( "Can't set Worker-Hauls for the thread pool: supplied number of worker-hauls is not equal to the number of threads in the pool." );
				try {
					for (int i = 0; i < m_aoWorkerHauls.Length; i++) {
						m_aoWorkerHauls[i].m_oActualWorker = aoWorkerHauls[i];
						// Any abort flag left over from an earlier run is cleared before the
						// threads start.
						m_aoWorkerHauls[i].m_oActualWorker.SetAbortFlag( false );
					}
					// This second check catches an AbortHaul that started while the hauls were
					// being loaded.
					if (m_bAbortInProgress)
						return;
					ThreadWorker.StartAllAndWaitToFinishHaul( m_aoThreadWorkers );
				} finally {
					//good unsetting results in encapsulation / separation of the function hauls which
					// are currently running from haul managment methods
					for (int i = 0; i < m_aoWorkerHauls.Length; i++)
						m_aoWorkerHauls[i].m_oActualWorker = null;
				}
			}
		}
		//NB: We don't use lock(this) here to avoid potential deadlock
		//  Also, we make m_bAbortInProgress volatile to get the explicit memory barriers for its manipulation.
		private volatile bool m_bAbortInProgress;
		/// <summary>
		/// Hauls that are not loaded yet, and empty shells, ignore the abort because their shells
		/// hold null.
		/// </summary>
		public void AbortHaul() {
			m_bAbortInProgress = true;
			for (int i = 0; i < m_aoWorkerHauls.Length; i++)
				m_aoWorkerHauls[i].SetAbortFlag( true );
			// Blocks until any running ExecuteWorkersHaul releases the lock. This makes a run that
			// was waiting for the lock and gets it first return at once without starting.
			lock (this) {
				m_bAbortInProgress = false;
			}
		}
	}
}
