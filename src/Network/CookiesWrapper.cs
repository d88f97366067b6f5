using System;
using System.IO;
using System.Net;

using StdLib.IOFiles;


namespace StdLib.Network {

	/// <summary>
	/// The class must stay serializable because SaveToBinFile and ReadFromBinFile store and restore
	/// the whole container through SerializerWrapper.
	/// </summary>
	[Serializable]
	public class CookiesWrapper : CookieContainer {
		
		#region constructors
		public CookiesWrapper() {
		}
		/// <summary>
		/// ReadFromTxtFile throws on a missing, empty or malformed file, so this constructor fails
		/// rather than producing an empty container.
		/// </summary>
		public CookiesWrapper( string sFileName ) {
			this.Add(ReadFromTxtFile(sFileName));
		}
		#endregion

		public void SaveToBinFile( string sFileName ) {
			SerializerWrapper.Serialize( sFileName, this );
		}

		#region public static CookiesWrapper ReadFromBinFile() - De-serializes all cookies encapsulated in the object.
		/// <summary>
		/// De-serializes all cookies encapsolated in the object.
		/// </summary>
		/// <param name="sFileName">
		/// Binary serialized file name in which cookies are to be stored.
		/// </param>
		/// <returns>
		/// Object containing cookies.
		/// </returns>
		public static CookiesWrapper ReadFromBinFile( string sFileName ) {
			try {
				object oCookies = SerializerWrapper.DeSerialize( sFileName );
				if (oCookies is CookiesWrapper)
					return (CookiesWrapper) oCookies;
				// This is thrown inside the try, so the catch below wraps it too and the caller
				// only sees the prefixed message.
				throw new System.Exception( "rendered object is of a wrong type." );
			}
			catch (System.Exception e) {
				throw new System.Exception( "DeSerialization of CookiesWrapper failed: " + e.Message );
			}
		}
		#endregion
		#region public static CookieCollection ReadFromTxtFile() - De-serializes cookies encapsolated in the text file.
		/// <summary>
		/// De-serializes cookies encapsolated in the text file.
		/// </summary>
		/// <param name="sFileName">
		/// Text serialized file name in which cookies are to be accumulated.
		/// </param>
		/// <returns>
		/// Cocllection object containing cookies.
		/// </returns>
		/// <example><code>
		/// the format is as follows:
		/// [CookieName] [CookieValue] [CookieDomain] [CookiePath]
		/// For example, line in the file can look like this:
		/// SESSIONID 1 203.0.113.10 /
		/// </code></example>
		public static CookieCollection ReadFromTxtFile( string sFileName ) {
			StreamReader sr = null;
			try {
				//make sure file exists:
				if (sFileName == null)
					throw new System.Exception( "no file name supplied."  );
				if (sFileName == "")
					throw new System.Exception( "no file name supplied."  );
				if (!File.Exists( sFileName ))
					throw new System.Exception( "specified file does not exitst."  );
				//open file and parse cookies:
				sr = File.OpenText( sFileName );
				CookieCollection oResult = new CookieCollection();
				string s = sr.ReadLine();
				// A file with no lines at all is an error, but a file holding only blank lines
				// passes and yields an empty collection.
				if (s == null)
					throw new System.Exception( "cookies file is empty."  );

				while (s != null) {
					if (s != "") {
						Cookie oCookie = new Cookie();
						// Runs of spaces or tabs produce empty fields, for example "a  b" gives
						// "a", "", "b". The empty ones are skipped below.
						string [] asCookieElements = s.Split(new char[] {' ','\t'});
						int iCurrElemIdx = 0;
						foreach (string sCE in asCookieElements) {
							if (sCE != string.Empty) {
								// The post-increment counts only non-empty fields, so a fifth
								// field throws at once.
								switch ( iCurrElemIdx++ ) {

									case 0:
										oCookie.Name = sCE;
										break;

									case 1:
										oCookie.Value = sCE;
										break;

									case 2:
										oCookie.Domain = sCE;
										break;

									case 3:
										oCookie.Path = sCE;
										break;

									default:
										throw new System.Exception( "invalid cookie file format - row has too many elements."  );
								}
							}
						}
						// Exactly four fields are required, so a value cannot be empty or contain
						// a space or tab.
						if (iCurrElemIdx != 4)
							throw new System.Exception( "invalid cookie file format - number of elements in a row."  );
						oResult.Add(oCookie);
					}
					s = sr.ReadLine();
				}
				sr.Close();
				return oResult;
			}
			catch (System.Exception e) {
				// The reader is closed on every failure path, including the validation throws
				// above.
				if (sr != null)
					sr.Close();
				throw new System.Exception( "Cannot retreive cookies from file: " + e.Message );
			}
		}
		#endregion
	}
}
