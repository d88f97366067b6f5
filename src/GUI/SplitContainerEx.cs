/*
 * Turns on double-buffered user painting for the splitter container and draws a grab handle over
 * the splitter bar after the base painting.
 */
using System.Windows.Forms;
using System.Drawing;

namespace StdLib.GUI
{
// оказывается есть баг http://support.microsoft.com/default.aspx?scid=kb;en-us;932254
// следующий класс его исправляет
public class SplitContainerEx : System.Windows.Forms.SplitContainer
{
	public SplitContainerEx() : base()
	{
		SetStyle(ControlStyles.AllPaintingInWmPaint, true);
		SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
		SetStyle(ControlStyles.UserPaint, true);
		SetStyle(ControlStyles.ResizeRedraw, true);
	}
	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		// Disabled containers draw the handle in its disabled look.
		ControlPaint.DrawGrabHandle(e.Graphics, SplitterRectangle, false, this.Enabled);
	}
}
}
