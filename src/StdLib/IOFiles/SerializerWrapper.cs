using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace StdLib.IOFiles
{
	public static class SerializerWrapper
	{
		private static string PrepareFileName(string sFileName)
		{
			if(!sFileName.EndsWith(".bin") && !sFileName.EndsWith(".BIN")) return sFileName + ".bin";
			else return sFileName;
		}
		public static void Serialize(string sFileName, Object o)
		{
			Stream ostrm = null;
		try{
			BinaryFormatter bf = new BinaryFormatter();
			ostrm = new FileStream(PrepareFileName(sFileName), FileMode.Create, FileAccess.Write, FileShare.None);
			bf.Serialize(ostrm,o);
		}catch(Exception E){throw new Exception(E.Message+"\nwhen trying to serialize object to file ["+sFileName+"].");}
		finally{if(ostrm != null) ostrm.Close();}
		}
		public static object DeSerialize(string sFileName)
		{
			Stream istrm = null;
			try{
				BinaryFormatter bf = new BinaryFormatter();
				istrm = new FileStream(PrepareFileName(sFileName), FileMode.Open, FileAccess.Read, FileShare.Read);
				return bf.Deserialize(istrm);
			}
			catch(Exception E){throw new Exception(E.Message+"\nwhen trying to deserialize object to file ["+sFileName+"].");}
			finally{if(istrm != null) istrm.Close();}
		}
	}
}
