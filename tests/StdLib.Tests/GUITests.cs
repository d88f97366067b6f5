/*
 * Drives WinForms components in-process: control state saved to and restored from a file, the file
 * and folder dialogs, the notify-icon application context with its menu, and the SplitContainerEx
 * painting. The facts run in the "GUI" collection, so they never run alongside other facts.
 * Dialogs and menus are operated by a WinForms Timer whose ticks run on the UI thread while a
 * modal dialog or Application.Run pumps messages.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using StdLib.GUI;
using Xunit;

namespace StdLib.Tests
{
    /// <summary>
    /// DisableParallelization keeps xUnit from running this collection at the same time as any
    /// other test collection.
    /// </summary>
    [CollectionDefinition("GUI", DisableParallelization = true)]
    public class GUICollection { }

    [Collection("GUI")]
    public class GUITests : TempFolderTests
    {
        /// <summary>Runs the action on the open dialog (found among Application.OpenForms) once it shows.</summary>
        private static string WithDialog(Func<string> delShow, Action<Form> delOnDialog)
        {
            // ShowDialog keeps pumping messages, so the Tick handler runs inside delShow. The
            // handler stops the timer before acting so the action runs once, and the finally
            // disposes the timer even if delShow throws.
            Timer oTimer = new Timer { Interval = 100 };
            oTimer.Tick += (oSender, oArgs) =>
            {
                Form oDialog = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Visible && o.Modal);
                if (oDialog == null)
                    return;
                oTimer.Stop();
                delOnDialog(oDialog);
            };
            oTimer.Start();
            try { return delShow(); }
            finally { oTimer.Dispose(); }
        }

        /// <summary>
        /// Searches depth-first through nested controls and strips '&amp;' mnemonic markers, so
        /// "&amp;Open" matches "Open". Returns null if no button matches.
        /// </summary>
        private static Button FindButton(Control oParent, string sText)
        {
            foreach (Control oControl in oParent.Controls)
            {
                if (oControl is Button && oControl.Text.Replace("&", "") == sText)
                    return (Button)oControl;
                Button oFound = FindButton(oControl, sText);
                if (oFound != null)
                    return oFound;
            }
            return null;
        }

        [Fact]
        public void GUIControlState_SavesAndRestoresControlsThroughItsFile()
        {
            // Each control is set to a value other than its default, saved, then changed, then
            // restored through a new GUIControlState read from the file.
            RadioButton oRadio = new RadioButton { Checked = true };
            CheckBox oCheck = new CheckBox { ThreeState = true, CheckState = CheckState.Indeterminate };
            NumericUpDown oNumber = new NumericUpDown { Maximum = 100, Value = 42 };
            TextBox oText = new TextBox { Text = "hello" };
            ComboBox oCombo = new ComboBox();
            oCombo.Items.AddRange(new object[] { "red", "green" });
            // "blue" is not among the items, yet it is restored, so the combo's text is saved
            // rather than a selected index.
            oCombo.Text = "blue";

            GUIControlState oState = new GUIControlState();
            oState.Add("radio", oRadio);
            oState.Add("check", oCheck);
            oState.Add("number", oNumber);
            oState.Add("text", oText);
            oState.Add("combo", oCombo);
            string sFile = Path.Combine(m_sDir, "state.bin");
            oState.SaveToFile(sFile);

            oRadio.Checked = false;
            oCheck.CheckState = CheckState.Unchecked;
            oNumber.Value = 1;
            oText.Text = "";
            oCombo.Text = "red";

            GUIControlState oRead = new GUIControlState(sFile);
            oRead.SetControl("radio", oRadio);
            oRead.SetControl("check", oCheck);
            oRead.SetControl("number", oNumber);
            oRead.SetControl("text", oText);
            oRead.SetControl("combo", oCombo);
            Assert.True(oRadio.Checked);
            Assert.Equal(CheckState.Indeterminate, oCheck.CheckState);
            Assert.Equal(42m, oNumber.Value);
            Assert.Equal("hello", oText.Text);
            Assert.Equal("blue", oCombo.Text);

            // The failures checked are: a saved key restored into a different control type, an
            // unknown key, an unsupported Label, a duplicate key (ArgumentException), a second
            // Remove of the same key, and a missing file.
            Assert.Throws<Exception>(() => oRead.SetControl("text", oCheck));
            Assert.Throws<Exception>(() => oRead.SetControl("missing", oText));
            Assert.Throws<Exception>(() => oState.Add("label", new Label()));
            Assert.Throws<ArgumentException>(() => oState.Add("text", oText));
            oRead.Remove("text");
            Assert.Throws<Exception>(() => oRead.Remove("text"));
            Assert.Throws<Exception>(() => new GUIControlState(Path.Combine(m_sDir, "missing.bin")));
        }

        [Fact]
        public void FileNameDlg_ReturnsTheAcceptedPathOrNullOnCancel()
        {
            string sFile = Path.Combine(m_sDir, "chosen.txt");
            File.WriteAllText(sFile, "x");

            // Accepting a dialog returns the path, while Cancel returns null. OK on the folder
            // dialog returns the folder it opened at.
            Assert.Equal(sFile, WithDialog(() => FileNameDlg.Open("Text|*.txt", "Pick", sFile), o => FindButton(o, "Open").PerformClick()));
            Assert.Null(WithDialog(() => FileNameDlg.Open("Text|*.txt", "Pick", sFile), o => FindButton(o, "Cancel").PerformClick()));
            string sNew = Path.Combine(m_sDir, "new.txt");
            Assert.Equal(sNew, WithDialog(() => FileNameDlg.Save("Text|*.txt", "Save", sNew), o => FindButton(o, "Save").PerformClick()));
            Assert.Equal(m_sDir, WithDialog(() => FileNameDlg.OpenFolder("Folder", m_sDir), o => FindButton(o, "OK").PerformClick()));
            Assert.Null(WithDialog(() => FileNameDlg.OpenFolder("Folder", m_sDir), o => FindButton(o, "Cancel").PerformClick()));
        }

        [Fact]
        public void AppContextNotifyIcon_BuildsItsMenuAndEndsOnExit()
        {
            string sDone = "";
            // A null entry becomes a separator, and an item with no action appears disabled.
            AppContextNotifyIcon.MenuItem[] aoItems =
            {
                new AppContextNotifyIcon.MenuItem("Run", () => sDone += "run;"),
                null,
                new AppContextNotifyIcon.MenuItem("More", new[] { new AppContextNotifyIcon.MenuItem("Deep", () => sDone += "deep;") }),
                new AppContextNotifyIcon.MenuItem("Disabled")
            };
            int iMenuBuilds = 0;
            AppContextNotifyIcon oContext = new AppContextNotifyIcon(SystemIcons.Application, "StdLib", () => { iMenuBuilds++; return aoItems; });
            oContext.EvtOnMouseDouble += () => sDone += "double;";
            // The NotifyIcon is read from the private field m_oNotifyIcon by reflection, so the
            // fact can open its menu and watch for its disposal.
            NotifyIcon oIcon = (NotifyIcon)typeof(AppContextNotifyIcon).GetField("m_oNotifyIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(oContext);
            bool bIconDisposed = false;
            oIcon.Disposed += (oSender, oArgs) => bIconDisposed = true;
            string[] asTitles = null;

            Timer oTimer = new Timer { Interval = 50 };
            // Runs once inside the loop of Application.Run: it clicks Run and the nested Deep
            // item, and raises a double-click through the protected OnDoubleClick. It then closes
            // and reopens the menu, which builds it a second time, and clicks the last item,
            // "&Exit", which ends Application.Run.
            oTimer.Tick += (oSender, oArgs) =>
            {
                oTimer.Stop();
                oContext.ShowNotifyIconAlert("message", "title", 100);
                oIcon.ContextMenuStrip.Show(new Point(10, 10));
                ToolStripItemCollection oMenu = oIcon.ContextMenuStrip.Items;
                asTitles = oMenu.Cast<ToolStripItem>().Select(o => o is ToolStripSeparator ? "-" : o.Text + (o.Enabled ? "" : "(off)")).ToArray();
                oMenu[0].PerformClick();
                ((ToolStripMenuItem)oMenu[2]).DropDownItems[0].PerformClick();
                typeof(NotifyIcon).GetMethod("OnDoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(oIcon, new object[] { EventArgs.Empty });
                oIcon.ContextMenuStrip.Close();
                oIcon.ContextMenuStrip.Show(new Point(10, 10));
                oMenu[oMenu.Count - 1].PerformClick();
            };
            oTimer.Start();
            Application.Run(oContext);
            oTimer.Dispose();
            oContext.Dispose();
            Assert.True(bIconDisposed);

            // The context appends its own separator and "&Exit" after the supplied items. The
            // builder count of 2 matches the two openings of the menu.
            Assert.Equal(new[] { "Run", "-", "More", "Disabled(off)", "-", "&Exit" }, asTitles);
            Assert.Equal("run;deep;double;", sDone);
            Assert.Equal(2, iMenuBuilds);
            // A null icon is refused.
            Assert.Throws<Exception>(() => new AppContextNotifyIcon(null, "x", () => aoItems));
        }

        [Fact]
        public void SplitContainerEx_PaintsItsGrabHandle()
        {
            // Both containers get the same size, splitter distance and width. The pixels inside
            // SplitterRectangle are then compared, and at least one difference means
            // SplitContainerEx draws something on the splitter.
            Func<SplitContainer, Bitmap> Draw = oSplit =>
            {
                oSplit.Size = new Size(200, 100);
                oSplit.SplitterDistance = 90;
                oSplit.SplitterWidth = 10;
                Bitmap oBitmap = new Bitmap(200, 100);
                oSplit.DrawToBitmap(oBitmap, new Rectangle(0, 0, 200, 100));
                return oBitmap;
            };
            SplitContainerEx oSplitEx = new SplitContainerEx();
            Bitmap oWithHandle = Draw(oSplitEx);
            Bitmap oPlain = Draw(new SplitContainer());
            Rectangle oSplitter = oSplitEx.SplitterRectangle;
            int iDiffering = 0;
            for (int x = oSplitter.Left; x < oSplitter.Right; x++)
                for (int y = oSplitter.Top; y < oSplitter.Bottom; y++)
                    if (oWithHandle.GetPixel(x, y) != oPlain.GetPixel(x, y))
                        iDiffering++;
            Assert.True(iDiffering > 0);
        }
    }
}
