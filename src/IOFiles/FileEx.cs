/*
 * Compares two files by length and then by SHA-1 hash. Equal hashes are taken as equal content.
 */
using System.IO;
using System.Security.Cryptography;

namespace StdLib.IOFiles
{
public class FileEx
{
	public static bool IsSameContent(FileInfo oFile1, FileInfo oFile2)
	{
		// Differing lengths settle the answer without reading either file.
		if(oFile1.Length != oFile2.Length) return false;

		byte[] aHash1, aHash2;
		using(SHA1Cng sha1 = new SHA1Cng())
		{
			using(FileStream oStream1 = oFile1.OpenRead()) aHash1 = sha1.ComputeHash(oStream1);
			using(FileStream oStream2 = oFile2.OpenRead()) aHash2 = sha1.ComputeHash(oStream2);
		}
		for(int i=0; i<aHash1.Length; i++) if(aHash1[i]!=aHash2[i]) return false;
		return true;
	}
}
}
