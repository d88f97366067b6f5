/*
 * Static wrappers around the open-file, save-file and folder dialogs. Each returns the chosen
 * path, or null when the dialog ends with anything other than OK. The shorter overloads forward
 * nulls to the full versions, and a null argument leaves that dialog setting at its default. A
 * null owner calls the parameterless ShowDialog; otherwise the dialog is shown modal to that
 * owner.
 */
using System.Windows.Forms;

namespace StdLib.GUI
{
public static class FileNameDlg
{
	public static string Open(IWin32Window oOwner, string sFilter, string sTitle, string sInitFileName)
	{
		OpenFileDialog of = new OpenFileDialog();

		// The dialog starts in the process's current directory, and RestoreDirectory puts that
		// directory back after the dialog closes, whatever folder the user browsed to.
		of.InitialDirectory = ".";
		if(sFilter != null) of.Filter = sFilter;
		// FilterIndex is 1-based, so the first pattern in the filter string is preselected.
		of.FilterIndex = 1;
		of.RestoreDirectory = true;
		// The open dialog refuses names of files that do not exist.
		of.CheckFileExists = true;
		if(sTitle != null) of.Title = sTitle;
		if(sInitFileName != null) of.FileName = sInitFileName;
		if((oOwner==null?of.ShowDialog():of.ShowDialog(oOwner)) == DialogResult.OK) return of.FileName;
		return null;
	}

	public static string Save(IWin32Window oOwner, string sFilter, string sTitle, string sInitFileName)
	{
		SaveFileDialog sf = new SaveFileDialog(); 

		sf.InitialDirectory = ".";
		if(sFilter != null) sf.Filter = sFilter;
		sf.FilterIndex = 1;
		sf.RestoreDirectory = true;
		// Saving must accept new names, so existence is not checked.
		sf.CheckFileExists = false;
		if(sTitle != null) sf.Title = sTitle;
		if(sInitFileName != null) sf.FileName = sInitFileName;
		if((oOwner==null?sf.ShowDialog():sf.ShowDialog(oOwner)) == DialogResult.OK) return sf.FileName;
		return null;
	}

	public static string Open(IWin32Window oOwner, string sFilter, string sTitle)
	{
		return Open(oOwner, sFilter, sTitle, null);
	}

	public static string Save(IWin32Window oOwner, string sFilter, string sTitle)
	{
		return Save(oOwner, sFilter, sTitle, null);
	}

	public static string Open(IWin32Window oOwner, string sFilter)
	{
		return Open(oOwner, sFilter, null, null);
	}

	public static string Save(IWin32Window oOwner, string sFilter)
	{
		return Save(oOwner, sFilter, null, null);
	}

	public static string Open(string sFilter, string sTitle, string sInitFileName)
	{
		return Open(null, sFilter, sTitle, sInitFileName);
	}

	public static string Save(string sFilter, string sTitle, string sInitFileName)
	{
		return Save(null, sFilter, sTitle, sInitFileName);
	}

	public static string Open(string sFilter, string sTitle)
	{
		return Open(null, sFilter, sTitle, null);
	}

	public static string Save(string sFilter, string sTitle)
	{
		return Save(null, sFilter, sTitle, null);
	}

	public static string Open(string sFilter)
	{
		return Open(null, sFilter, null, null);
	}

	public static string Save(string sFilter)
	{
		return Save(null, sFilter, null, null);
	}


//____________________________folder
	public static string OpenFolder(IWin32Window oOwner, string sTitle, string sInitFolderName)
	{
		// Description is the text shown above the folder tree. SelectedPath both preselects the
		// start folder and returns the user's choice.
		FolderBrowserDialog fb = new FolderBrowserDialog();  
		if(sTitle != null) fb.Description = sTitle;
		if(sInitFolderName != null) fb.SelectedPath = sInitFolderName;
		if((oOwner==null?fb.ShowDialog():fb.ShowDialog(oOwner)) == DialogResult.OK) return fb.SelectedPath;
		return null;
	}

	public static string OpenFolder(IWin32Window oOwner, string sTitle)
	{
		return OpenFolder(oOwner, sTitle, null);
	}

	public static string OpenFolder(IWin32Window oOwner)
	{
		return OpenFolder(oOwner, null, null);
	}

	public static string OpenFolder(string sTitle, string sInitName)
	{
		return OpenFolder(null, sTitle, sInitName);
	}

	public static string OpenFolder(string sTitle)
	{
		return OpenFolder(null, sTitle, null);
	}

	public static string OpenFolder()
	{
		return OpenFolder(null, null, null);
	}
}
}
