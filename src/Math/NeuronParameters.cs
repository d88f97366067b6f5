/*
 * Wraps a fixed-length array of a neuron's tuning values, 1 to 2000 entries long, with
 * bounds-checked indexed access. One constructor allocates the array at a given length and the
 * other copies a given array. ParameterVector hands out the stored array itself, so callers such
 * as NeuralNet can copy from it in bulk or pass it on to be written.
 */
using System;

namespace StdLib.Math
{
        /// <summary>
        /// Count is fixed for the object's lifetime because the array field is readonly and is
        /// never reallocated; only the element values change.
        /// </summary>
        public class NeuronParameters
        {
                // fixed maximum parameter count per a neuron 
                private const int cm_iMaxNumParameters = 2000;

                // protected readonly internal array of parameters
                protected readonly double[] m_adParameterVector;

                #region Public Methods

                // number of parameters
                public int Count { get { return m_adParameterVector.Length; } }

                // Indexer
                public double this[int iParameterIndex]
                {
                        get
                        {
                                // Both accessors accept only indexes from 0 to Count-1 and throw
                                // on anything else.
                                if (iParameterIndex < 0 || iParameterIndex >= m_adParameterVector.Length)
                                {
                                        throw new Exception("Invalid index to access (get) parameter of a neuron.");
                                }
                                return m_adParameterVector[iParameterIndex];
                        }
                        set
                        {
                                if (iParameterIndex < 0 || iParameterIndex >= m_adParameterVector.Length)
                                {
                                        throw new Exception("Invalid index to access (set) parameter of a neuron.");
                                }
                                m_adParameterVector[iParameterIndex] = value;
                        }
                }

                // read only parameters array
                public double[] ParameterVector { get { return m_adParameterVector; } }

                #endregion

                #region Constructors

                // Constructor for unqualified parameter (will be initialized by net trainig later on)
                public NeuronParameters(int iParameterVectorLength)
                {
                        if (iParameterVectorLength <= 0 || iParameterVectorLength > cm_iMaxNumParameters)
                        {
                                throw new Exception("Invalid number of input parameters for a NeuronParameters constructor.");
                        }
                        // A new double array starts at all zeros until training or SetParameters
                        // fills it.
                        m_adParameterVector = new double[iParameterVectorLength];
                }

                // Constructor to initialize parameters with a given vector
                public NeuronParameters(double[] adParameterVector)
                {
                        if (adParameterVector == null)
                        {
                                throw new Exception("Error: input parameters vector for a NeuronParameters constructor is null.");
                        }
                        if (adParameterVector.Length == 0 || adParameterVector.Length > cm_iMaxNumParameters)
                        {
                                throw new Exception("Invalid size of input parameters vector for a NeuronParameters constructor.");
                        }
                        // Clone copies the values, so later changes to the caller's array do not
                        // reach these parameters.
                        m_adParameterVector = (double[])adParameterVector.Clone();
                }

                #endregion Constructors
        }
}
