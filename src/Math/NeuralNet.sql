-- Tables of NeuralNet.SaveToDatabase and of the NeuralNet loading constructor (SQLite)
create table NeuralNetHdr (NetworkID integer primary key autoincrement, NetworkName nvarchar(200) not null unique);
create table NeuronList (NetworkID int not null, NeuronIndex int not null, NeuronType int not null, OutputNeuronFlag bit not null, primary key (NetworkID, NeuronIndex));
create table NeuronParameters (NetworkID int not null, NeuronIndex int not null, ParameterIndex int not null, ParameterValue float not null, primary key (NetworkID, NeuronIndex, ParameterIndex));
create table NeuronSynapses (NetworkID int not null, NeuronIndex int not null, SynapseIndex int not null, SynapseNeuronIndex int not null, primary key (NetworkID, NeuronIndex, SynapseIndex));
