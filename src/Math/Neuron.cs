using System;

namespace StdLib.Math
{
        /// <summary>
        /// represents a single generic neuron wiht flexible number of parameters and ranging functions
        /// nothing is designed on the layer topology 
        /// - this is up to subclass to determine, where the Neuron class provides a maximum flexibility
        /// The class provides a many synapses model where multiple input ares and only 
        /// a single output axon
        /// </summary>
        public abstract class Neuron
        {
                /// <summary>
                /// Upper bound on the synapse count; a count of zero is rejected as well.
                /// </summary>
                private const int cm_iMaxNumInputSynapses = 1000;

                // initialized in constructors - null entries are network inputs - is readonly/synchronization - safe
                private readonly Neuron[] m_aoInputSynapseList;

                // does not contain nulls - initialized in constructors - is readonly/synchronization - safe
                protected readonly NeuronParameters m_oParameters;

                // is not on public interface - as it is set by neuron internal method
                protected double m_dOutput;

                #region Constructors

                // Constructor to make a neuron with specified synapses - neuron parameters should be optimized in subclass
                protected Neuron(Neuron[] aoInputSynapseList, NeuronParameters oParameters)
                {
                        // Check input synapse list
                        if (aoInputSynapseList == null)
                        {
                                throw new Exception("InputSynapseList argument is null in Neuron constructor.");
                        }
                        if (aoInputSynapseList.Length == 0 || aoInputSynapseList.Length > cm_iMaxNumInputSynapses)
                        {
                                throw new Exception("Invalid number of synapses in InputSynapseList argument of Neuron constructor.");
                        }
                        // Stores the caller's array rather than a copy. NeuralNetFeedFwd relies on
                        // this to share one array across a level. Null entries are allowed and
                        // mark network inputs.
                        m_aoInputSynapseList = aoInputSynapseList;

                        // check parameters
                        if (oParameters == null)
                        {
                                throw new Exception("Parameters argument is null in Neuron constructor.");
                        }
                        m_oParameters = oParameters;
                }

                // Constructor to make a neuron without specified synapses. Neuron parameters should be
                // optimized in subclass and synapses in the outer network code
                protected Neuron(int iNumInputSynapses, NeuronParameters oParameters)
                {
                        // Check input synapse list
                        if (iNumInputSynapses <= 0 || iNumInputSynapses > cm_iMaxNumInputSynapses)
                        {
                                throw new Exception("Invalid number of synapses in NumInputSynapses argument of Neuron constructor.");
                        }
                        // Every synapse starts as null, that is, a network input, until
                        // SetSynapseNeuron connects it.
                        m_aoInputSynapseList = new Neuron[iNumInputSynapses];

                        // check parameters
                        if (oParameters == null)
                        {
                                throw new Exception("Parameters argument is null in Neuron constructor.");
                        }
                        m_oParameters = oParameters;
                }

                #endregion

                #region Synapses and Parameters

                /// <summary>
                /// Implementations are expected to call PulseInputBasic first and then set
                /// m_dOutput.
                /// </summary>
                public abstract void PulseInput(double[] adInputVector);

                // Number of synapses
                public int NumInputSynapses
                {
                        get
                        {
                                return m_aoInputSynapseList.Length;
                        }
                }

                // Get a Neuron at the "other end" of a synapse
                public Neuron GetSynapseNeuron(int iSynapseIndex)
                {
                        // A null return means the synapse is a network input.
                        if (iSynapseIndex < 0 || iSynapseIndex >= m_aoInputSynapseList.Length)
                        {
                                throw new Exception("Invalid index to access (get) input synapse of a neuron.");
                        }
                        return m_aoInputSynapseList[iSynapseIndex];
                }

                // Set one [up-stream] Neuron to a specified input synapse
                public void SetSynapseNeuron(int iSynapseIndex, Neuron oSynapseNeuron)
                {
                        if (iSynapseIndex < 0 || iSynapseIndex >= m_aoInputSynapseList.Length)
                        {
                                throw new Exception("Invalid index to access (set) input synapse of a neuron.");
                        }
                        // Null is accepted and turns the synapse into a network input. The write
                        // goes into the possibly shared synapse array, so every neuron holding
                        // that array sees it.
                        m_aoInputSynapseList[iSynapseIndex] = oSynapseNeuron;
                }

                // Neuron function parameters as neurons tuning parameters 
                public NeuronParameters Parameters { get { return m_oParameters; } }

                #endregion

                #region Pulse Input, Keep State and Generate Pulse Output

                // Output
                public double Output { get { return m_dOutput; } }

                // Protected Methods
                protected void PulseInputBasic(double[] adInputVector)
                {
                        // sanity checks
                        if (adInputVector == null)
                        {
                                throw new Exception("Input vector of Neuron.PulseInput() is null.");
                        }
                        // Input values are matched to synapses by position, so the lengths must be
                        // equal.
                        if (adInputVector.Length != NumInputSynapses)
                        {
                                throw new Exception("Input vector of Neuron.PulseInput() length is not equal to number of input synapses.");
                        }
                }

                #endregion

                #region Neuron Type and Constructors

                // Enum listing ava;iable neurons - add to the list and also to generic versions of CreateNeuron
                public enum NeuronTypeEnum { TanhS = 0 }        // TanhS neurons = sigmoid
                public abstract NeuronTypeEnum NeuronType { get; }

                // Generic contructor, diferentiate by Neuron Type
                public static Neuron CreateNeuron(NeuronTypeEnum eNeuronType, Neuron[] aoInputSynapseList)
                {
                        // TanhS is the only type handled. A new enum member needs a branch in all
                        // three factories, or they throw.
                        if (eNeuronType == NeuronTanhS.StaticNeuronType)
                        {
                                // Parameters are sized to the synapse count and start at zero.
                                return new NeuronTanhS(aoInputSynapseList);
                        }
                        throw new Exception("Class Neuron Programming Error: unhandled neuron type in CreateNeuron method.");
                }

                // Generic contructor with specified synapses and parameters
                public static Neuron CreateNeuron(NeuronTypeEnum eNeuronType, Neuron[] aoInputSynapseList, NeuronParameters oParameters)
                {
                        if (eNeuronType == NeuronTanhS.StaticNeuronType)
                        {
                                return new NeuronTanhS(aoInputSynapseList, oParameters);
                        }
                        throw new Exception("Class Neuron Programming Error: unhandled neuron type in CreateNeuron method.");
                }

                // Generic contructor with number of synapses and parameters - synapses are connected later on
                public static Neuron CreateNeuron(NeuronTypeEnum eNeuronType, int iNumInputSynapses, NeuronParameters oParameters)
                {
                        if (eNeuronType == NeuronTanhS.StaticNeuronType)
                        {
                                return new NeuronTanhS(iNumInputSynapses, oParameters);
                        }
                        throw new Exception("Class Neuron Programming Error: unhandled neuron type in CreateNeuron method.");
                }

                #endregion
        }
}
