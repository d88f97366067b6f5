/*
 * Binary serialization of an object graph to a file and back. The file name is given a .bin
 * extension when it lacks one. Failures are rethrown with the file name appended, and the stream
 * is closed in every case. Only deserialization installs the binder, so reading a file can create
 * only the types IsDataType accepts.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace StdLib.IOFiles
{
	public static class SerializerWrapper
	{
		/// <summary>
		/// Lets a file create only data types: StdLib's own, primitives, enums, and the framework's collections and cookies.
		/// </summary>
		private class DataTypesBinder : SerializationBinder
		{
			private static readonly string[] m_asDataNamespaces = { "System.Collections", "System.Collections.Generic", "System.Globalization", "System.Net" };

			public override Type BindToType(string sAssemblyName, string sTypeName)
			{
				Type oType = Type.GetType(sTypeName + ", " + sAssemblyName, true);
				if(!IsDataType(oType)) throw new Exception("Error in SerializerWrapper.DeSerialize(): the file holds type [" + oType.FullName + "], which is not a data type.");
				return oType;
			}
			private static bool IsDataType(Type oType)
			{
				// Arrays are judged by their element type. Closed generics pass only when the
				// generic definition and every type argument pass, so a List of a StdLib type is
				// accepted but a List of a type outside the rules is not.
				if(oType.IsArray) return IsDataType(oType.GetElementType());
				if(oType.IsGenericType && !oType.IsGenericTypeDefinition) return IsDataType(oType.GetGenericTypeDefinition()) && Array.TrueForAll(oType.GetGenericArguments(), IsDataType);
				return oType.Assembly == typeof(SerializerWrapper).Assembly || oType.IsPrimitive || oType.IsEnum || oType == typeof(object) || oType == typeof(string) || oType == typeof(decimal)
					|| Array.IndexOf(m_asDataNamespaces, oType.Namespace) >= 0;
			}
		}
		private static string PrepareFileName(string sFileName)
		{
			// For example, "state" becomes "state.bin", while "state.Bin" becomes "state.Bin.bin"
			// because only the all-lower and all-upper endings are recognised.
			if(!sFileName.EndsWith(".bin") && !sFileName.EndsWith(".BIN")) return sFileName + ".bin";
			else return sFileName;
		}
		public static void Serialize(string sFileName, Object o)
		{
			Stream ostrm = null;
		try{
			BinaryFormatter bf = new BinaryFormatter();
			// FileMode.Create overwrites an existing file, and FileShare.None blocks other access
			// while writing.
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
				bf.Binder = new DataTypesBinder();
				istrm = new FileStream(PrepareFileName(sFileName), FileMode.Open, FileAccess.Read, FileShare.Read);
				return bf.Deserialize(istrm);
			}
			catch(Exception E){throw new Exception(E.Message+"\nwhen trying to deserialize object to file ["+sFileName+"].");}
			finally{if(istrm != null) istrm.Close();}
		}
	}
}
