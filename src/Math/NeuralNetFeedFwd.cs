using System;
using System.Collections.Generic;
using StdLib.Database;

namespace StdLib.Math
{
        /// <summary>
        /// Levels are stored input first: level 0 reads the outside input vector, and the last
        /// level produces the network output.
        /// </summary>
        public class NeuralNetFeedFwd : NeuralNet
        {
                // consts
                private const int cm_iMaxNumLevels = 10;
                private const int cm_iMaxNumNeuronsPerLevel = 100;

                #region Variables

                private Neuron[][] m_aoNeuronsFramework;   // neuron framework

                #endregion

                #region Public Interface

                // 2-dimensional read only neuron indexer - where the first dimension is level number
                // and second level neuron number within the level
                public Neuron this[int iLevel, int iNeuronIndex]
                {
                        get
                        {
                                if (iLevel < 0 || iLevel >= m_aoNeuronsFramework.Length)
                                {
                                        throw new Exception("Invalid level index to access neuron of the NeuralNetFeedFwd.");
                                }
                                if (iNeuronIndex < 0 || iNeuronIndex >= m_aoNeuronsFramework[iLevel].Length)
                                {
                                        throw new Exception("Invalid neuron index within level to access neuron of the NeuralNetFeedFwd.");
                                }
                                return m_aoNeuronsFramework[iLevel][iNeuronIndex];
                        }
                }

                // length of the input to every neuron of the first level that comes from "outer world"
                public int InputVectorLength { get { return m_aoNeuronsFramework[0][0].NumInputSynapses; } }

                // number of levels in this FF network
                public int NumLevels { get { return m_aoNeuronsFramework.Length; } }

                #endregion

                #region Overrided Methods
        
                // overrided depending on the topology 
                public override Vector ThouhgtPulse(Vector vInputSignal)
                {
                        // Sanity checks
                        if (vInputSignal == null)
                        {
                                throw new Exception("Error: input signal vector for ThouhgtPulse of NeuralNetFeedFwd is null.");
                        }
                        // Only neuron [0][0] is checked. Both constructors give every level-0
                        // neuron the same synapse count.
                        if (vInputSignal.Dim != InputVectorLength)
                        {
                                throw new Exception("Invalid length of input signal vector for ThouhgtPulse of NeuralNetFeedFwd.");
                        }

                        // Generate level 0 pulses
                        double[] adLevelInputSignal = vInputSignal.InternalArray;
                        // Each level's outputs become the next level's input. Level 0 receives the
                        // caller's internal array directly, without a copy.
                        for (int i0 = 0; i0 < NumLevels; i0++)
                        {
                                // pulse those neurons of a current level
                                for (int j0 = 0; j0 < m_aoNeuronsFramework[i0].Length; j0++)
                                {
                                        // PulseInput rejects input of the wrong length. For a
                                        // level above 0 that length is the previous level's neuron
                                        // count, because that level's row array is its synapse
                                        // list.
                                        m_aoNeuronsFramework[i0][j0].PulseInput(adLevelInputSignal);
                                }

                                // prepare the input signal for the next level
                                adLevelInputSignal = new double[m_aoNeuronsFramework[i0].Length];
                                // The last array filled here is the last level's output and is
                                // wrapped as the return value.
                                for (int j0 = 0; j0 < adLevelInputSignal.Length; j0++)
                                {
                                        adLevelInputSignal[j0] = m_aoNeuronsFramework[i0][j0].Output;
                                }
                        }

                        // same array as input for the next level is also an output of the last level
                        return new Vector(adLevelInputSignal, true);
                }

                #endregion

                #region Constructors

                // Make a new (un trained) Feed Forward network by specifying the number of levels
                // and number of neurons for every level
                public NeuralNetFeedFwd(Neuron.NeuronTypeEnum eNeuronType, int iNetworkInputSize, int[] aiNumNeuronsForEachLevel)
                {
                        // Check parameters
                        if (iNetworkInputSize < 1)
                        {
                                throw new Exception("Error: the NetworkInputSize parameter of NeuralNetFeedFwd constructor is less than one.");
                        }
                        if (aiNumNeuronsForEachLevel == null)
                        {
                                throw new Exception("Error: the NumNeuronsForEachLevel parameter of NeuralNetFeedFwd constructor is null.");
                        }
                        // Between 1 and cm_iMaxNumLevels levels are accepted. The database
                        // constructor enforces the same limit.
                        if (aiNumNeuronsForEachLevel.Length == 0 || aiNumNeuronsForEachLevel.Length > cm_iMaxNumLevels)
                        {
                                throw new Exception("Error: invalid number of levels specified in NumNeuronsForEachLevel parameter of NeuralNetFeedFwd constructor.");
                        }

                        // Create neurons
                        m_aoNeuronsFramework = new Neuron[aiNumNeuronsForEachLevel.Length][];
                        // Counts neurons so the flat m_aoNeurons array can be sized. It is reset
                        // and reused below as a write index.
                        int iTotalNumOfNeurons = 0;
                        for (int i0 = 0; i0 < aiNumNeuronsForEachLevel.Length; i0++)
                        {
                                // Each level is validated as it is built, so a bad entry throws
                                // part way through construction.
                                if (aiNumNeuronsForEachLevel[i0] <= 0 || aiNumNeuronsForEachLevel[i0] > cm_iMaxNumNeuronsPerLevel)
                                {
                                        throw new Exception("Error: invalid number of neurons on a single level specified in NumNeuronsForEachLevel parameter of NeuralNetFeedFwd constructor.");
                                }
                                m_aoNeuronsFramework[i0] = new Neuron[aiNumNeuronsForEachLevel[i0]];
                                // One array is shared by every neuron of a level. Level 0 gets a
                                // fresh array of nulls, marking network inputs. A higher level
                                // gets the previous row of m_aoNeuronsFramework itself, so
                                // SetSynapseNeuron on one neuron changes that row for the whole
                                // level.
                                Neuron[] aoInput = (i0 == 0) ? new Neuron[iNetworkInputSize] : m_aoNeuronsFramework[i0 - 1];
                                for (int j0 = 0; j0 < aiNumNeuronsForEachLevel[i0]; j0++)
                                {
                                        iTotalNumOfNeurons++;
                                        // Fully connected, with zeroed parameters, so an untrained
                                        // neuron outputs 0.5 for any input.
                                        m_aoNeuronsFramework[i0][j0] = Neuron.CreateNeuron(eNeuronType, aoInput);
                                }
                        }

                        // prepare reference to the input neurons 
                        m_aoInputNeurons = m_aoNeuronsFramework[0];

                        // prepare reference to the output neurons
                        m_aoOutputNeurons = m_aoNeuronsFramework[aiNumNeuronsForEachLevel.Length - 1];

                        // prepare reference to the network grapf array of neurons
                        m_aoNeurons = new Neuron[iTotalNumOfNeurons];
                        // Flattening order is level by level, inputs first, then by index within a
                        // level.
                        iTotalNumOfNeurons = 0;
                        for (int i0 = 0; i0 < aiNumNeuronsForEachLevel.Length; i0++)
                        {
                                for (int j0 = 0; j0 < aiNumNeuronsForEachLevel[i0]; j0++)
                                {
                                        m_aoNeurons[iTotalNumOfNeurons++] = m_aoNeuronsFramework[i0][j0];
                                }
                        }
                }

                // Denerate a trained instance from a database 
                public NeuralNetFeedFwd(DatabaseConnectionSpec oConnectionSpec, string sNeuralNetName) : base(oConnectionSpec, sNeuralNetName)
                {
                        // NOTE: constructor calling chain: first the NeuralNet class constructor retrieves the record from the
                        // database and create the basic instance of NeuralNet class. The, NeuralNetFeedFwd contructor creates the 
                        // level structure and checks that the network conforms to a feed forward definition. 
                        try
                        {
                                // use hash set to ensure the uniques of neurons on every level
                                HashSet<Neuron> oNeuronHashSet = new HashSet<Neuron>();

                                // Level 0 is the most-up stream  = network outputs, then  reverted in the end of constructor
                                List<Neuron[]> oLevelList = new List<Neuron[]>();
                                // The walk starts at the outputs and moves upstream. An empty
                                // output list fails at index [0] below and is reported through the
                                // wrapper.
                                oLevelList.Add(m_aoOutputNeurons);      
                                foreach (Neuron oNeuron in m_aoOutputNeurons)
                                {
                                        // The set spans all levels. A neuron found twice, within a
                                        // level or across levels, is rejected, and this also stops
                                        // a cycle from looping.
                                        if (!oNeuronHashSet.Add(oNeuron))
                                        {
                                                throw new Exception("Output Neuron list have duplicate entries.");
                                        }
                                }

                                // prepare to build next upstream level excluding the fact that it is the input
                                int iLastLevelNumNeurons = m_aoOutputNeurons.Length;
                                // Each pass validates level j0 and either finishes or adds the
                                // level upstream of it. At most cm_iMaxNumLevels levels, outputs
                                // included, can finish.
                                for (int j0 = 0; j0 < cm_iMaxNumLevels; j0++)
                                {
                                        // get upstream neurons and typical number of synapses for the current level and check for uniformity of synapse count across the level
                                        int iNumberOfSynapses = oLevelList[j0][0].NumInputSynapses;
                                        Neuron[] oUpstreamNeurons = new Neuron[iNumberOfSynapses];
                                        // Neuron 0 of the level is the reference. Every other
                                        // neuron must have the same upstream neurons in the same
                                        // synapse order, compared by reference.
                                        for (int j = 0; j < iNumberOfSynapses; j++) { oUpstreamNeurons[j] = oLevelList[j0][0].GetSynapseNeuron(j); }
                                        // Starts at 1 because neuron 0 is the reference.
                                        // iLastLevelNumNeurons equals the length of
                                        // oLevelList[j0].
                                        for (int j = 1; j < iLastLevelNumNeurons; j++)
                                        {
                                                Neuron oCurNeuron = oLevelList[j0][j];
                                                if (oCurNeuron.NumInputSynapses != iNumberOfSynapses)
                                                {
                                                        throw new Exception("Unequal number of synapses across level [" + j0 + "].");
                                                }
                                                for (int i = 0; i < iNumberOfSynapses; i++)
                                                {
                                                        if (oUpstreamNeurons[i] != oCurNeuron.GetSynapseNeuron(i))
                                                        {
                                                                throw new Exception("Unequal synapse unpstream neurons across level [" + j0 + "].");
                                                        }
                                                }
                                        }

                                        // if synapses are nulls then the previously build level is the input level
                                        if (oUpstreamNeurons[0] == null)
                                        {
                                                // setup levels - first revert the level list direction (currently from outputs to inputs and is needs to be opposite) and then copy it
                                                m_aoNeuronsFramework = new Neuron[oLevelList.Count][];
                                                // Reversing puts the input level at index 0,
                                                // matching the layout built by the other
                                                // constructor.
                                                oLevelList.Reverse();
                                                oLevelList.CopyTo(m_aoNeuronsFramework);

                                                // return - the loading process is done
                                                return;
                                        }

                                        // add the next, upstream level to network and check that the previous levels do not have intersections with this level
                                        for (int i = 0; i < oUpstreamNeurons.Length; i++)
                                        {
                                                // Only synapse 0 decides whether this is the input
                                                // level. A null at a later synapse, after a non-null
                                                // first one, is caught here.
                                                Neuron oNeuronToCheck = oLevelList[j0][0].GetSynapseNeuron(i);
                                                if (oNeuronToCheck == null) { throw new Exception("Null synapse (input) detected in the non-input level [" + j0 + "]."); }
                                                if (!oNeuronHashSet.Add(oNeuronToCheck)) { throw new Exception("Level [" + j0 + "] Neuron list have duplicate entries at or below the level."); }
                                        }
                                        oLevelList.Add(oUpstreamNeurons);
                                        // The next level's width is this level's synapse count.
                                        iLastLevelNumNeurons = iNumberOfSynapses;
                                }
                                // Reached only when no level with null synapses was found within
                                // the level limit.
                                throw new Exception("Exceeded maximum allowed number of network graph feed-forward levels.");
                        }
                        catch (Exception e)
                        {
                                // Wraps every failure, including index errors from an empty level,
                                // as a plain Exception keeping only the message.
                                throw new Exception("Error in NeuralNetFeedFwd constructor (load from database): " + e.Message);
                        }
                }
                #endregion
        }
}
