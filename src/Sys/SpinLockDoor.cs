using System;
using System.Threading;

namespace StdLib.Sys {
	/// <summary>(Re)Lockable door with integer-valued lock-turns.
	/// Lockers add lock-turns via TurnLock(), the unlocking party removes them via TurnUnlock().
	/// EnterDoor() waits (with timeout) for all pending lock-turns to be unlocked, and WaitTillLocked() waits for the door to get locked.
	/// The class is realized through the Monitor's lock(this) and manual-reset events.
	/// </summary>
	public class SpinLockDoor {

		/// <summary>
		/// Counter meaning: 0 means open, a positive value is the number of lock turns held, and a
		/// negative value is the same turns while an EnterDoor call is pending.
		/// </summary>
		private const int m_iMaxNumLockTurns = 100000;
		private volatile int m_iNumLockTurns;  //dyn-write via lock(this)
		private ManualResetEvent m_oEvtEnterDoor = new ManualResetEvent( true );         //none;    monitored wait event for the door (to open) in `EnterDoor`, initially set
		private ManualResetEvent m_oEvtLockDoor  = new ManualResetEvent( false );        //none;    monitored wait event for the door (to lock down) in `WaitTillLocked`
		private volatile bool m_bUrgentFlag;                                             //dyn-write via lock(this)

		public bool UrgentFlag { get { return m_bUrgentFlag; } }

		public bool TurnLock() {
			lock (this) {
				// While an EnterDoor call is pending, no new lock turns are accepted.
				if (m_iNumLockTurns < 0)
					return false;
				if (m_iNumLockTurns == m_iMaxNumLockTurns)
					throw new System.Exception( "Maximum number of locking turns is to be exceded for SpinLockDoor." );
				// Only the step from 0 to 1 closes the enter event and signals the lock event.
				if (m_iNumLockTurns == 0) {
					m_oEvtEnterDoor.Reset();
					m_oEvtLockDoor.Set();
				}
				m_iNumLockTurns += 1;
				return true;
			}
		}

		public void TurnUnlock( int iNumSpins ) {
			if (iNumSpins == 0)
				return;
			if (iNumSpins < 0)
				throw new System.Exception( "Requested number of unlock spins is negative for the door of SpinLockDoor." );
			lock (this) {
				// Abs is needed because the counter may be negative while an enter is pending.
				// Unlocking more turns than are held throws.
				if (System.Math.Abs( m_iNumLockTurns ) < iNumSpins)
					throw new System.Exception( "Cannot perform unlocking the door of SpinLockDoor because it is either already open, or will be open by less number of turns than requested." );
				// The counter always moves toward zero, whichever sign it has.
				if (m_iNumLockTurns > 0)
					m_iNumLockTurns -= iNumSpins;
				else
					m_iNumLockTurns += iNumSpins;
				// Reaching zero releases a waiting EnterDoor and re-arms WaitTillLocked.
				if (m_iNumLockTurns == 0) {
					m_oEvtEnterDoor.Set();
					m_oEvtLockDoor.Reset();
				}
			}
		}
		public void TurnUnlock() { TurnUnlock( 1 ); }

		public bool TurnUnlockOnlyWhenEnterDoorPending() {
			lock (this) {
				if (m_iNumLockTurns >= 0)
					return false;
				// Monitor locks are re-entrant, so calling TurnUnlock while holding the lock does
				// not deadlock.
				TurnUnlock();
				return true;
			}
		}

		public bool EnterDoor( System.TimeSpan oTimeout, bool bUrgentFlag ) {
			//NB: A negative counter indicates a pending request for the door to open
			lock (this) {
				if (m_iNumLockTurns == 0)
					return true;   //NB: door is not locked
				if (m_iNumLockTurns < 0)
					throw new System.Exception( "Cannot unlock the door of SpinLockDoor because there is already pending request for the door to open." );
				// Negating the counter marks the pending enter and makes TurnLock refuse new
				// turns.
				m_iNumLockTurns = -m_iNumLockTurns;
				m_bUrgentFlag = bUrgentFlag;
			}
			//We now wait by a lock-free(this) call, so that unlocking can be done concurrently
			//	NB: it is very important that the Urgent-flag is accessed within lock(this) since the Unlock-call can always be done concurrently
			if (m_oEvtEnterDoor.WaitOne( oTimeout, false)) {
				lock (this) {
					m_bUrgentFlag = false;
					return true;
				}
			} else {
				//NB: if the enter-door event timed out, we have to return the lock-counter into a +ve state.
				//	However, the enter-door event may have been signaled right after the wait timed out,
				//	hence we test the event again within lock(this) before changing the counter.
				lock (this) {
					if (m_oEvtEnterDoor.WaitOne( System.TimeSpan.Zero, false )) {
						//The EnterDoor event did get signalled before we could return the lock into waiting state
						m_bUrgentFlag = false;
						return true;
					}
					if (m_iNumLockTurns >= 0) {
						m_bUrgentFlag = false;
						throw new System.Exception( "Unexpected/programming error in SpinLockDoor: NumLockTurns changed to positive (indicating unlock) before the monitored-wait indicated unlock." );
					}
					// The counter may have shrunk through concurrent unlocks while waiting. Only
					// its sign is restored.
					m_iNumLockTurns = -m_iNumLockTurns;
					m_bUrgentFlag = false;
					return false;
				}
			}
		}

		public void WaitTillLocked() {
			//NB: Only waits while the door is unlocked (zero lock-turns)
			lock (this) {
				if (m_iNumLockTurns != 0)
					return;
			}
			// The lock event is set under the lock, so a lock taken between the check and this
			// wait is not missed. A lock that is taken and released in between is missed, and the
			// wait continues until the next lock.
			m_oEvtLockDoor.WaitOne();
		}
	}
}
