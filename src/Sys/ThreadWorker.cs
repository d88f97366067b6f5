using System;
using System.Threading;

namespace StdLib.Sys {
	/// <summary>Worker thread which executes the haul (IWorkerHaul.HaulWorkerFunction) of its worker on demand.
	/// The thread is kept from one haul to the next; it is a background thread, so it does not keep the process alive.
	/// </summary>
	public class ThreadWorker {

		private IWorkerHaul m_oWorkerHaul;
		private Thread m_oThread = null;
		/// <summary>
		/// Auto-reset, so each Set runs exactly one haul.
		/// </summary>
		private AutoResetEvent m_oEvtStartHaul = new AutoResetEvent( false );
		/// <summary>
		/// Initially set, meaning idle, so waiting on a worker that never started returns at once.
		/// </summary>
		private ManualResetEvent m_oEvtHaulDone = new ManualResetEvent( true );
		private Exception m_oHaulException = null;

		public static int NumCPU { get { return Environment.ProcessorCount; } }

		public ThreadWorker( IWorkerHaul oWorkerHaul ) {
			if (oWorkerHaul == null)
				throw new System.Exception( "Error in ThreadWorker constructor: worker-haul argument is null." );
			m_oWorkerHaul = oWorkerHaul;
		}

		private void ThreadFunction() {
			while (true) {
				m_oEvtStartHaul.WaitOne();
				try {
					m_oWorkerHaul.HaulWorkerFunction();
				} catch (Exception e) {
					// The exception is kept for StartAllAndWaitToFinishHaul and the thread keeps
					// looping for the next haul.
					m_oHaulException = e;
				} finally {
					m_oEvtHaulDone.Set();
				}
			}
		}

		private void StartHaul() {
			if (m_oThread == null) {
				// The thread is created on the first haul and runs for the life of the process.
				m_oThread = new Thread( ThreadFunction );
				m_oThread.IsBackground = true;
				m_oThread.Start();
			}
			// The error is cleared and the done event reset before the start signal, so a waiter
			// cannot see a stale done state or a stale error.
			m_oHaulException = null;
			m_oEvtHaulDone.Reset();
			m_oEvtStartHaul.Set();
		}

		/// <summary>Starts the hauls of all the workers at once, each on its own thread, and returns when all of them have finished.
		/// An exception thrown by a haul is re-thrown to the caller after all the hauls have finished.</summary>
		public static void StartAllAndWaitToFinishHaul( ThreadWorker[] aoThreadWorkers ) {
			for (int i = 0; i < aoThreadWorkers.Length; i++)
				aoThreadWorkers[i].StartHaul();
			Exception oHaulException = null;
			for (int i = 0; i < aoThreadWorkers.Length; i++) {
				// All hauls are awaited before anything is thrown. Only the first failure in array
				// order is reported.
				aoThreadWorkers[i].m_oEvtHaulDone.WaitOne();
				if (oHaulException == null)
					oHaulException = aoThreadWorkers[i].m_oHaulException;
			}
			if (oHaulException != null)
				throw new System.Exception( "Error in ThreadWorker.StartAllAndWaitToFinishHaul(): a worker haul failed: " + oHaulException.Message, oHaulException );
		}
	}
}
