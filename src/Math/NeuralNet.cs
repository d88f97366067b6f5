/*
 * Holds a network as a flat array of Neuron objects plus input and output subsets, and moves its
 * state in two ways. GetParameters flattens the tunable parameters of all neurons into one vector
 * in neuron-array order, and SetParameters writes them back in the same order; NumParameters is
 * computed once and cached. SaveToDatabase replaces any stored copy under a network name with rows
 * in four tables keyed by each neuron's array index. The loading constructor reads those rows
 * back, rebuilds each neuron and its synapse links, and derives input neurons from null synapses
 * and output neurons from a stored flag.
 */
using System;
using System.Collections.Generic;
using StdLib.Database;

namespace StdLib.Math
{
        /// <summary>
        /// Not spesified topology yet made to handle a simple trival case as necessary for the current proejct need.
        /// It contains array of neurons that its topology is not yet spesified. thr specific neural net 
        /// topology needs to be spesified by subclasses
        /// Code is optimized for maximum speed of the thought pulse operation.
        /// </summary>
        public abstract class NeuralNet
        {
                #region Variables

                /// <summary>
                /// Defines the index of every neuron: the flat parameter layout and the NeuronIndex
                /// stored in every table both follow this order.
                /// </summary>
                protected Neuron[] m_aoNeurons;         // neuron list
                /// <summary>
                /// Loading puts here each neuron that has at least one null synapse, in ascending
                /// index order.
                /// </summary>
                protected Neuron[] m_aoInputNeurons;    // input neurons never inputed by outputs
                /// <summary>
                /// Loading fills this from OutputNeuronFlag and sorts it by index; saving writes
                /// that flag from membership in this array.
                /// </summary>
                protected Neuron[] m_aoOutputNeurons;   // output neurons never inputs

                /// <summary>
                /// Zero means not yet computed; CalculateNumParameters fills it on first use and
                /// keeps it.
                /// </summary>
                private int m_iNumParameters = 0; // number of parameters = number of elements 
                                                  // in the grand parameter vector              

                #endregion

                #region Public Interface

                // generate current output (this method is inherently nom thread safe)
                public abstract Vector ThouhgtPulse(Vector vInputSignal);

                // read only neuron indexer
                public Neuron this[int iNeuronIndex]
                {
                        get
                        {
                                if (iNeuronIndex < 0 || iNeuronIndex >= m_aoNeurons.Length)
                                {
                                        throw new Exception("Invalid neuron index to access neuron of the neural net.");
                                }
                                return m_aoNeurons[iNeuronIndex];
                        }
                }

                // number of parameters
                public int NumParameters { get { CalculateNumParameters(); return m_iNumParameters; } }

                // get parameters vector
                public Vector GetParameters()
                {
                        // Sizing from NumParameters also triggers the one-time count and its check
                        // that the neuron array exists.
                        double[] adValues = new double[NumParameters];
                        int iArrayPtr = 0;
                        for (int j = 0; j < m_aoNeurons.Length; j++)
                        {
                                // Neuron j's parameters land right after those of neurons 0 to
                                // j-1; e.g. with counts 3 and 4, the second neuron fills indexes 3
                                // to 6 of a 7-element array.
                                m_aoNeurons[j].Parameters.ParameterVector.CopyTo(adValues, iArrayPtr);
                                iArrayPtr = iArrayPtr + m_aoNeurons[j].Parameters.Count;
                        }
                        return new Vector(adValues, true);
                }

                // set a new parameter array (method is not thread safe)
                public void SetParameters(VectorR vParametersGrandVector)
                {
                        // The null and length checks run before any neuron is touched, so a
                        // rejected vector leaves every parameter as it was.
                        if (vParametersGrandVector == null)
                        {
                                throw new Exception("Error: input parameter for SetParameters of NeuralNet is null.");
                        }
                        // The length must equal the cached total exactly, so a vector from
                        // GetParameters of a network with the same neurons fits.
                        if (vParametersGrandVector.Dim != NumParameters)
                        {
                                throw new Exception("Error: input parameter for SetParameters of NeuralNet has invalid length.");
                        }
                        int iArrayPtr = 0;
                        for (int j = 0; j < m_aoNeurons.Length; j++)
                        {
                                // Each neuron receives its slice through the array returned by
                                // ParameterVector, which is NeuronParameters' own storage, so the
                                // neurons change in place; the running offset gives the same
                                // layout as GetParameters.
                                vParametersGrandVector.FillArray(m_aoNeurons[j].Parameters.ParameterVector, iArrayPtr);
                                iArrayPtr = iArrayPtr + m_aoNeurons[j].Parameters.Count;
                        }
                }

                // output neuron list length
                protected int OutputVectorLength
                {
                        get
                        {
                                if (m_aoOutputNeurons == null)
                                {
                                        throw new Exception("Error: property OutputVectorLength of NeuralNet was used before the list of neurons was initialized.");
                                }
                                return m_aoOutputNeurons.Length;
                        }
                }

                // save this instance to a database
                public virtual void SaveToDatabase(DatabaseConnectionSpec oConnectionSpec, string sNeuralNetName)
                {
                        // Declared outside the try so the finally block can dispose it whether or
                        // not saving fails.
                        IDatabaseConnection oDbCon = null;
                        try
                        {
                                // Check parameters
                                if (oConnectionSpec == null) { throw new Exception("ConnectionSpec parameter is null."); }
                                // Arguments are checked before a connection is opened, so bad
                                // arguments leave the database untouched.
                                if (string.IsNullOrEmpty(sNeuralNetName)) { throw new Exception("NeuralNetName parameter is null or empty."); }

                                // open connection
                                oDbCon = oConnectionSpec.CreateConnection();

                                // Delete content of tables in database for specified neural network name (this will allow to overwrite 
                                // a database record for a specific network name with a new content)
                                oDbCon.ExecuteNonQuery("delete from NeuronSynapses where NetworkID in (select NetworkID from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName) + ")");
                                oDbCon.ExecuteNonQuery("delete from NeuronParameters where NetworkID in (select NetworkID from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName) + ")");
                                oDbCon.ExecuteNonQuery("delete from NeuronList where NetworkID in (select NetworkID from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName) + ")");
                                // The header row is deleted last because the three deletes above
                                // find their rows through its NetworkID; saving under an existing
                                // name thus replaces the stored network instead of adding a second
                                // header, which the loader would reject.
                                oDbCon.ExecuteNonQuery("delete from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName));

                                // Add network name to the database
                                IDatabaseTableAccessor oDbTable = oDbCon.CreateTableAccessor("select * from NeuralNetHdr where 1=2");
                                // The accessor selects no rows (1=2), so it serves only as a
                                // target with the table's columns for appending.
                                oDbTable.AppendNewRow();
                                oDbTable["NetworkName"] = sNeuralNetName;
                                // NetworkID is never set here; the value the database stores for
                                // it is read back by name right after.
                                oDbTable.UpdateSourceTable();
                                oDbTable.Dispose();

                                // Remember network id that was assigned to this network instance
                                int iNetworkID = Convert.ToInt32(oDbCon.ExecuteScalar("select NetworkID from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName)));

                                // provide a dictionary for neuron to index translation
                                Dictionary<Neuron, int> oNeuronToIndex = new Dictionary<Neuron, int>();
                                // Maps each neuron instance to its array index so that synapse
                                // targets and output neurons can be written as indexes; a neuron
                                // appearing twice in the array makes Add throw.
                                for (int j = 0; j < m_aoNeurons.Length; j++)
                                {
                                        oNeuronToIndex.Add(m_aoNeurons[j], j);
                                }

                                // provide a "is it an output neuron" flags array to save it to the database 
                                // without search every time through the this.m_aoOutputNeurons array
                                bool[] abIsOutputNeuronFlags = new bool[m_aoNeurons.Length];
                                for (int j = 0; j < m_aoOutputNeurons.Length; j++)
                                {
                                        // An output neuron that is not in the neuron array has no
                                        // index, so the lookup throws and the save is abandoned.
                                        abIsOutputNeuronFlags[oNeuronToIndex[m_aoOutputNeurons[j]]] = true;
                                }

                                // save neuron list
                                oDbTable = oDbCon.CreateTableAccessor("select * from NeuronList where 1=2");
                                // One NeuronList row per neuron, keyed by its array index; the
                                // single UpdateSourceTable after the loop sends all of them.
                                for (int j = 0; j < m_aoNeurons.Length; j++)
                                {
                                        oDbTable.AppendNewRow();
                                        oDbTable["NetworkID"] = iNetworkID;
                                        oDbTable["NeuronIndex"] = j;
                                        // Stored so that the loader can call Neuron.CreateNeuron
                                        // with the same type.
                                        oDbTable["NeuronType"] = m_aoNeurons[j].NeuronType;
                                        oDbTable["OutputNeuronFlag"] = abIsOutputNeuronFlags[j];
                                }
                                oDbTable.UpdateSourceTable();
                                oDbTable.Dispose();

                                // save neuron parameters
                                oDbTable = oDbCon.CreateTableAccessor("select * from NeuronParameters where 1=2");
                                for (int j = 0; j < m_aoNeurons.Length; j++)
                                {
                                        // Each row carries the parameter's position within its
                                        // neuron; the loader requires these positions to run from
                                        // 0 to Count-1 without gaps.
                                        for (int i = 0; i < m_aoNeurons[j].Parameters.Count; i++)
                                        {
                                                oDbTable.AppendNewRow();
                                                oDbTable["NetworkID"] = iNetworkID;
                                                oDbTable["NeuronIndex"] = j;
                                                oDbTable["ParameterIndex"] = i;
                                                oDbTable["ParameterValue"] = m_aoNeurons[j].Parameters[i];
                                        }
                                }
                                oDbTable.UpdateSourceTable();
                                oDbTable.Dispose();

                                // save neuron synapses
                                oDbTable = oDbCon.CreateTableAccessor("select * from NeuronSynapses where 1=2");
                                for (int j = 0; j < m_aoNeurons.Length; j++)
                                {
                                        for (int i = 0; i < m_aoNeurons[j].NumInputSynapses; i++)
                                        {
                                                Neuron oSynapseNeuron = m_aoNeurons[j].GetSynapseNeuron(i);
                                                oDbTable.AppendNewRow();
                                                oDbTable["NetworkID"] = iNetworkID;
                                                oDbTable["NeuronIndex"] = j;
                                                oDbTable["SynapseIndex"] = i;
                                                // A null synapse is stored as -1; the loader turns
                                                // it back into null and uses it to mark the neuron
                                                // as an input neuron.
                                                oDbTable["SynapseNeuronIndex"] = (oSynapseNeuron == null) ? -1 : oNeuronToIndex[oSynapseNeuron];
                                        }
                                }
                                oDbTable.UpdateSourceTable();
                                oDbTable.Dispose();
                        }
                        catch (Exception e)
                        {
                                throw new Exception("Error in NeuralNet.SaveToDatabase(): " + e.Message);
                        }
                        finally
                        {
                                if (oDbCon != null) { oDbCon.Dispose(); }
                        }
                }

                #endregion

                #region Protected Methods

                // Constructor loads neural network from a database
                // NeuronLevel array is not loaded by this constructor - it is undetermined level structure
                protected NeuralNet(DatabaseConnectionSpec oConnectionSpec, string sNeuralNetName)
                {
                        IDatabaseConnection oDbCon = null;
                        try
                        {
                                // Check parameters
                                if (oConnectionSpec == null) { throw new Exception("ConnectionSpec parameter is null."); }
                                if (string.IsNullOrEmpty(sNeuralNetName)) { throw new Exception("NeuralNetName parameter is null or empty."); }

                                // open connection
                                oDbCon = oConnectionSpec.CreateConnection();

                                // check if neural network name record is presented  in the database
                                int iNumRecords = Convert.ToInt32(oDbCon.ExecuteScalar("select count(*) from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName)));
                                // Exactly one header row must match the name; zero rows and more
                                // than one row are each rejected.
                                if (iNumRecords <= 0) { throw new Exception("The database do not contain the requested neural network name in the NeuralNetHdr table."); }
                                if (iNumRecords > 1) { throw new Exception("The database is corrupted - contain more than one entry for requested neural network name in the NeuralNetHdr table."); }
                                // The id is kept as text and appended as is to the queries that
                                // follow.
                                string sNetworkID = oDbCon.ExecuteScalar("select NetworkID from NeuralNetHdr where NetworkName = " + SqlText(sNeuralNetName)).ToString();

                                // load the database records to the local synapse indexes storage
                                int iNumNeurons;     // number of neurons is not yet known
                                iNumRecords = Convert.ToInt32(oDbCon.ExecuteScalar("select count(*) from NeuronList where NetworkID = " + sNetworkID));
                                if (iNumRecords <= 0) { throw new Exception("The database do not contain any neurons in the NeuronList table."); }
                                // The neuron count comes from the NeuronList row count, and every
                                // NeuronIndex read later must lie from 0 to count-1.
                                iNumNeurons = iNumRecords;
                                // Per-neuron maps from synapse position to upstream neuron index;
                                // they are filled before any Neuron exists because the synapse
                                // counts are needed to create the neurons.
                                Dictionary<int, int>[] aiSynapses = new Dictionary<int, int>[iNumNeurons];
                                for (int i = 0; i < iNumNeurons; i++) { aiSynapses[i] = new Dictionary<int, int>(); }
                                IDatabaseForwardReader oDbReader = oDbCon.CreateForwardReader
                                        (
                                                "select * from NeuronSynapses where NetworkID = " + sNetworkID
                                        );
                                // Synapse rows are read in one forward pass; a row with an
                                // out-of-range NeuronIndex stops the load before any neuron is
                                // built.
                                while (oDbReader.ReadNext())
                                {
                                        // load the next record into list
                                        int iNeuronIndex = (int)oDbReader["NeuronIndex"];
                                        if (iNeuronIndex < 0 || iNeuronIndex >= iNumNeurons) { throw new Exception("Invalid NeuronIndex in NeuronSynapses table."); }
                                        int iSynapseIndex = (int)oDbReader["SynapseIndex"];
                                        int iSynapseNeuronIndex = (int)oDbReader["SynapseNeuronIndex"];
                                        // A repeated position for the same neuron is rejected
                                        // rather than overwritten.
                                        if (aiSynapses[iNeuronIndex].ContainsKey(iSynapseIndex)) { throw new Exception("Duplicate SynapseIndex in NeuronSynapses table."); }
                                        aiSynapses[iNeuronIndex].Add(iSynapseIndex, iSynapseNeuronIndex);
                                }
                                oDbReader.Dispose();

                                // load the database records to the local parameters lists
                                Dictionary<int, double>[] adParameterList = new Dictionary<int, double>[iNumNeurons];
                                // Per-neuron maps from parameter position to value; duplicate
                                // positions are rejected the same way.
                                for (int i = 0; i < iNumNeurons; i++) { adParameterList[i] = new Dictionary<int, double>(); }
                                oDbReader = oDbCon.CreateForwardReader
                                        (
                                                "select * from NeuronParameters where NetworkID = " + sNetworkID
                                        );
                                while (oDbReader.ReadNext())
                                {
                                        int iNeuronIndex = (int)oDbReader["NeuronIndex"];
                                        if (iNeuronIndex < 0 || iNeuronIndex >= iNumNeurons) { throw new Exception("Invalid NeuronIndex in NeuronParameters table."); }
                                        int iParameterIndex = (int)oDbReader["ParameterIndex"];
                                        double dParameterValue = (double)oDbReader["ParameterValue"];
                                        if (adParameterList[iNeuronIndex].ContainsKey(iParameterIndex)) { throw new Exception("Duplicate ParameterIndex in NeuronParameters table."); }
                                        adParameterList[iNeuronIndex].Add(iParameterIndex, dParameterValue);
                                }
                                oDbReader.Dispose();

                                // create a list of input and output neurons 
                                List<int> oInputNeuronIndexList = new List<int>();
                                List<int> oOutputNeuronIndexList = new List<int>();

                                // create a list of neurons - but wit empty synapses for now
                                m_aoNeurons = new Neuron[iNumNeurons];
                                oDbReader = oDbCon.CreateForwardReader
                                        (
                                                "select * from NeuronList where NetworkID = " + sNetworkID
                                        );
                                for (int i = 0; i < iNumNeurons; i++)
                                {
                                        // Exactly iNumNeurons rows must come back: a shortfall
                                        // throws here and a surplus throws after the loop.
                                        if (!oDbReader.ReadNext()) { throw new Exception("Database reading inconsistency - table NeuronList has counted more neurons than been retreived."); }
                                        // Rows may arrive in any order, because each neuron is
                                        // placed by its stored NeuronIndex, not by the loop
                                        // counter.
                                        int iNeuronIndex = (int)oDbReader["NeuronIndex"];
                                        Neuron.NeuronTypeEnum eNeuronType = (Neuron.NeuronTypeEnum)(int)oDbReader["NeuronType"];
                                        // Parameter positions must form 0 to n-1; e.g. stored
                                        // positions {0, 1, 3} give n = 3, position 2 is missing,
                                        // and the load fails.
                                        double[] adNeuronParameters = new double[adParameterList[iNeuronIndex].Count];
                                        for (int j = 0; j < adNeuronParameters.Length; j++)
                                        {
                                                if (!adParameterList[iNeuronIndex].ContainsKey(j)) { throw new Exception("Missing ParameterIndex in NeuronParameters table."); }
                                                adNeuronParameters[j] = adParameterList[iNeuronIndex][j];
                                        }
                                        int iNumInputSynapses = aiSynapses[iNeuronIndex].Count;
                                        // Created with the synapse count only; the links are
                                        // filled in the next pass, once every neuron object
                                        // exists.
                                        m_aoNeurons[iNeuronIndex] = Neuron.CreateNeuron(eNeuronType, iNumInputSynapses, new NeuronParameters(adNeuronParameters));
                                        if ((bool)oDbReader["OutputNeuronFlag"])
                                        {
                                                oOutputNeuronIndexList.Add(iNeuronIndex);
                                        }
                                }
                                if (oDbReader.ReadNext()) { throw new Exception("Database reading inconsistency - table NeuronList has counted less neurons than been retreived."); }
                                oDbReader.Dispose();

                                // connect up the synapses:
                                // first, find which neurons are inputs and remember their indexes
                                for (int i = 0; i < iNumNeurons; i++)
                                {
                                        bool bIsInputNeuron = false;
                                        // The synapse map is read by position from 0 to Count-1,
                                        // so a gap in the stored SynapseIndex values fails the
                                        // dictionary lookup and ends the load through the catch
                                        // below.
                                        for (int j = 0; j < aiSynapses[i].Count; j++)
                                        {
                                                // A negative stored index means an outside input and
                                                // becomes a null link.
                                                Neuron oUpStreamNeuron = (aiSynapses[i][j] < 0) ? null : m_aoNeurons[aiSynapses[i][j]];
                                                m_aoNeurons[i].SetSynapseNeuron(j, oUpStreamNeuron);
                                                if (oUpStreamNeuron == null)
                                                {
                                                        bIsInputNeuron = true;
                                                }
                                        }
                                        // A neuron counts as an input neuron when any of its
                                        // synapses is null, even if its other synapses connect to
                                        // neurons.
                                        if (bIsInputNeuron)
                                        {
                                                oInputNeuronIndexList.Add(i);
                                        }
                                }

                                // sanity chekcs
                                if (oInputNeuronIndexList.Count <= 0) { throw new Exception("network do not have input neurons."); }
                                // A loaded network needs at least one input neuron and one output
                                // neuron.
                                if (oOutputNeuronIndexList.Count <= 0) { throw new Exception("network do not have output neurons."); }

                                // setup input and output neurons internal array variables
                                m_aoInputNeurons = new Neuron[oInputNeuronIndexList.Count];
                                m_aoOutputNeurons = new Neuron[oOutputNeuronIndexList.Count];
                                int k0;
                                k0 = 0;
                                foreach (int iNeuronIndex in oInputNeuronIndexList)
                                {
                                        m_aoInputNeurons[k0++] = m_aoNeurons[iNeuronIndex];
                                }
                                k0 = 0;
                                // Inputs are already in ascending order because they were
                                // collected by index; outputs are sorted so their order follows
                                // neuron index rather than the order the NeuronList rows were
                                // read.
                                oOutputNeuronIndexList.Sort();  // to make sure that the output vector is sorted by the neuron index
                                foreach (int iNeuronIndex in oOutputNeuronIndexList)
                                {
                                        m_aoOutputNeurons[k0++] = m_aoNeurons[iNeuronIndex];
                                }
                        }
                        catch (Exception e)
                        {
                                // Every load failure, including a KeyNotFoundException from the
                                // dictionaries or an invalid cast of a column value, comes out as
                                // an Exception with this prefix and the inner message.
                                throw new Exception("Error in NeuralNet constructor (load from database): " + e.Message);
                        }
                        finally
                        {
                                // The connection is disposed here whether loading succeeded or
                                // threw.
                                if (oDbCon != null) { oDbCon.Dispose(); }
                        }
                }

                // simple constructor - derived classes set up the neurons themselves
                protected NeuralNet() { }

                #endregion

                #region Private Methods

                // calculates number of parameters - thgis numner is bserved in SetParameters invokation 
                private void CalculateNumParameters()
                {
                        // Sums only while the cache is zero; e.g. neurons with 3 and 4 parameters
                        // give 7, which later calls return without recounting.
                        if (m_iNumParameters == 0)
                        {
                                if (m_aoNeurons == null)
                                {
                                        throw new Exception("Error: property NumParameters of NeuralNet was used before the list of neurons was initialized.");
                                }
                                for (int i = 0; i < m_aoNeurons.Length; i++)
                                {
                                        m_iNumParameters = m_iNumParameters + m_aoNeurons[i].Parameters.Count;
                                }
                        }
                }

                // quotes a text value as an SQL string literal
                private static string SqlText(string sValue)
                {
                        // Doubles every single quote and wraps the result in quotes, so it's
                        // becomes 'it''s'; every network name placed into SQL text above goes
                        // through this.
                        return "'" + sValue.Replace("'", "''") + "'";
                }

                #endregion
        }
}
