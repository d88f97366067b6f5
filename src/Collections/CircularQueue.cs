using System;
using System.Linq;

namespace StdLib.Collections
{
    /// <summary>
    /// Fixed-capacity FIFO over an array. The live elements are the QueueSize slots starting at
    /// m_iHead, wrapping past the end of the array.
    /// </summary>
    public class CircularQueue<T>
    {
        T[] m_aoCircle;
        int m_iHead; // points to next element in queue to be returned by Dequeue()
        int m_iQueueSize; // current number of elements in the queue
        readonly bool m_bIgnoreOverflow;
        bool m_bOverflowHappened;


        public int CircleSize { get { return m_aoCircle.Length; } }
        public int QueueSize { get { return m_iQueueSize; } }
        public bool OverflowHappened { get { return m_bOverflowHappened; } }

        /// <summary>
        /// Allows to check if overflow happened (causing loss of data) if the CircularQueue was constructed with bIgnoreOverflow = true.
        /// </summary>
        public void DismissOverflowHappened()
        {
            m_bOverflowHappened = false;
        }

        public T this[int i]
        {
            get
            {
                if ( i < 0 || i >= m_iQueueSize )
                    throw new Exception("Invalid index to access element in the CircularQueue.");
                i += m_iHead;

                // The logical index is offset by head and wrapped once. For example, with circle
                // 5, head 3 and i 3, the sum is 6 and the slot is 1. One subtraction suffices
                // because both i and head are below CircleSize.
                return m_aoCircle[ i < CircleSize ? i : i-CircleSize ];
            }
        }

        public void Enqueue( T o )
        {
            if ( m_iQueueSize == CircleSize )
            {
                // The flag is set even when the exception below is thrown.
                m_bOverflowHappened = true;
                if ( !m_bIgnoreOverflow )
                    throw new Exception("CircularQueue overfow when edding an element.");
     
                // When full, the head slot holds the oldest element. It is overwritten and head
                // advances, so the size stays at CircleSize and the oldest element is dropped.
                m_aoCircle[m_iHead] = o;
                m_iHead++;
                if ( m_iHead >= CircleSize )
                    m_iHead = 0;
            }
            else
            {
                // Tail is head plus size, wrapped once. For example, with circle 4, head 3 and
                // size 2, the sum is 5 and the slot is 1.
                int iTail = m_iHead + m_iQueueSize;
                m_iQueueSize++;
                m_aoCircle[iTail < CircleSize ? iTail : iTail-CircleSize] = o;
            }
        }

        public T Dequeue()
        {
            if ( m_iQueueSize == 0)
                throw new Exception("Cannot remove element from CircularQueue because it is empty.");
            m_iQueueSize--;
            
            int iHead = m_iHead;
            m_iHead++;
            if ( m_iHead >= CircleSize )
                m_iHead = 0;

            return m_aoCircle[iHead];
        }

        /// <param name="iCircleSize">Size of the circle - maximum number of elements that may be placed in the queue</param>
        /// <param name="bIgnoreOverflow">Flag to discard elements on 'enqueue' operation when the circle is full (by discarding 
        /// the oldest elements) rather than throwing an exception</param>
        public CircularQueue( int iCircleSize, bool bIgnoreOverflow )
        {
            if ( iCircleSize <= 0 )
                throw new Exception("Non-positive CircleSize argument in the CircularQueue constructor.");
            m_aoCircle = new T[iCircleSize];
            m_iHead = 0;
            m_iQueueSize = 0;
            m_bIgnoreOverflow = bIgnoreOverflow;
            m_bOverflowHappened = false;
        }
    }
}
