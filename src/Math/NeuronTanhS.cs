using System;

namespace StdLib.Math
{
        /// <summary>
        /// The 0.5 * tanh(parameter[0] * input[0] + ... + parameter[n] * input[n]) + 0.5
        /// where "n" is the number of synapses in the neuron - equal to length of input vector in any {pulse input}
        /// </summary>
        public class NeuronTanhS : Neuron
        {
                // static meta property of the NeuronTanhS class - that identifies which type of neuron the class implements
                public static NeuronTypeEnum StaticNeuronType { get { return NeuronTypeEnum.TanhS; } }

                // overrided property - that exposes the static "NeuronType" (identification of the type of the class) of the Neuron class
                public override NeuronTypeEnum NeuronType { get { return StaticNeuronType; } }

                // overrides {virtual abstract} method in the Neuron class - implements a mathenatics of how 
                // input pulses form an output pulse of NeuronTanhS/NeuronSigmoid class
                public override void PulseInput(double[] adInputVector)
                {
                        // call Neuron class method for standard sanity checks
                        PulseInputBasic(adInputVector);

                        // Example: with parameters [1, 2] and input [0.5, 0.25] the sum is 1, and
                        // the output is 0.5*tanh(1)+0.5 ≈ 0.881. A sum of 0 gives exactly 0.5.
                        double dSum = 0.0;
                        for (int i = 0; i < NumInputSynapses; i++)
                        {
                                // Parameter i weights input i. There is no separate bias term.
                                dSum = dSum + m_oParameters[i] * adInputVector[i];
                        }        
                        // This maps the weighted sum into the 0 to 1 range; very large sums
                        // saturate at 0 or 1.
                        m_dOutput = 0.5 * System.Math.Tanh(dSum) + 0.5;
                }

                #region Contructors

                // constructors with and without parameters
                public NeuronTanhS(Neuron[] aoInputSynapseList) : base(aoInputSynapseList, new NeuronParameters(aoInputSynapseList.Length)) { }
                /// <summary>
                /// The count check runs after the base constructor, so a null list or null
                /// parameters is reported by Neuron first.
                /// </summary>
                public NeuronTanhS(Neuron[] aoInputSynapseList, NeuronParameters oParameters) : base(aoInputSynapseList, oParameters)
                {
                        if (aoInputSynapseList.Length != oParameters.Count)
                        {
                                throw new Exception("Error: unequal length (count) of input synapse list and parameter vector for NeuronTanhS constructor.");
                        }
                }
                /// <summary>
                /// The synapse count and the parameter count must match, one weight per synapse.
                /// </summary>
                public NeuronTanhS(int iNumInputSynapses, NeuronParameters oParameters) : base(iNumInputSynapses, oParameters)
                {
                        if (iNumInputSynapses != oParameters.Count)
                        {
                                throw new Exception("Error: unequal length (count) of input synapses and parameter vector for NeuronTanhS constructor.");
                        }
                }

                #endregion
        }
}
