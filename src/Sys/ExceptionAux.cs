/*
 * Marks an exception as fatal or non-fatal through an entry in its Data dictionary. IsFatal reads
 * that mark back.
 */
using System;
using System.Windows.Forms;

namespace StdLib.Sys
{
public class ExceptionAux
{
	#region Constants
	private const string mc_sFatalDataFieldName = "Fatal";
	#endregion

	#region Properties
	public static string FatalDataFieldName { get { return mc_sFatalDataFieldName; }}
	#endregion

	#region Methods
	public static Exception SetFatal(Exception e)
	{
		e.Data[mc_sFatalDataFieldName] = true;
		return e;
	}

	public static Exception SetNonFatal(Exception e)
	{
		e.Data[mc_sFatalDataFieldName] = false;
		return e;
	}

	public static bool IsFatal(Exception e)
	{
		// An exception that was never marked counts as non-fatal.
		return e.Data.Contains(mc_sFatalDataFieldName) && (bool)e.Data[mc_sFatalDataFieldName];
	}


	#endregion
}
}
