/*
 * Tests storing a feed-forward neural net in a SQLite database and loading it back by name. Before
 * each test, the constructor creates the database in the temporary folder and runs the
 * NeuralNet.sql schema script from the output folder.
 */
using System;
using System.IO;
using StdLib.Database;
using StdLib.Math;
using Xunit;

namespace StdLib.Tests
{
    public class NeuralNetDatabaseTests : TempFolderTests
    {
        private readonly DatabaseConnectionSpec m_oSpec;

        public NeuralNetDatabaseTests()
        {
            m_oSpec = new DatabaseConnectionSpec(DatabaseConnectionSpec.DatabaseTypeEnum.SQLite, Path.Combine(m_sDir, "net.db"), "netpass");
            IDatabaseConnection oDb = m_oSpec.CreateConnection();
            oDb.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Math", "NeuralNet.sql")));
            oDb.Dispose();
        }

        [Fact]
        public void SaveToDatabase_ThenLoadByName_GivesTheSameNet()
        {
            NeuralNetFeedFwd oNet = new NeuralNetFeedFwd(Neuron.NeuronTypeEnum.TanhS, 2, new[] { 3, 1 });
            Vector vParameters = new Vector(oNet.NumParameters);
            for (int i = 0; i < vParameters.Dim; i++)
                vParameters[i] = 0.3 * i - 1.0;
            oNet.SetParameters(vParameters);
            oNet.SaveToDatabase(m_oSpec, "net");
            // Saving twice under one name still leaves a single header row, as counted below.
            oNet.SaveToDatabase(m_oSpec, "net");

            NeuralNetFeedFwd oLoaded = new NeuralNetFeedFwd(m_oSpec, "net");
            Assert.Equal(2, oLoaded.NumLevels);
            Assert.Equal(2, oLoaded.InputVectorLength);
            Assert.Equal(vParameters.InternalArray, oLoaded.GetParameters().InternalArray);
            Vector vInput = new Vector(new[] { 0.5, -0.25 }, false);
            Assert.Equal(oNet.ThouhgtPulse(vInput)[0], oLoaded.ThouhgtPulse(vInput)[0], 12);

            IDatabaseConnection oDb = m_oSpec.CreateConnection();
            Assert.Equal(1L, oDb.ExecuteScalar("select count(*) from NeuralNetHdr"));
            // Four neurons are stored. The two input synapses of neuron 0 are the rows with
            // SynapseNeuronIndex -1.
            Assert.Equal(4L, oDb.ExecuteScalar("select count(*) from NeuronList"));
            Assert.Equal(2L, oDb.ExecuteScalar("select count(*) from NeuronSynapses where SynapseNeuronIndex = -1 and NeuronIndex = 0"));
            oDb.Dispose();

            Exception oError = Assert.Throws<Exception>(() => new NeuralNetFeedFwd(m_oSpec, "unknown"));
            Assert.Contains("requested neural network name", oError.Message);
        }
    }
}
