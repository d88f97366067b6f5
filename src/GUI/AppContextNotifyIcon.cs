/*
 * An ApplicationContext that keeps a tray icon alive and offers a context menu rebuilt from the
 * caller's delegate each time it opens, always ending with an Exit item that calls ExitThread. A
 * left click starts a timer; a double click stops it and raises EvtOnMouseDouble. The menu
 * therefore opens on a single left click only when no double click follows. Nested MenuItem
 * descriptions are converted to ToolStripItems with a depth limit.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace StdLib.GUI
{

public class AppContextNotifyIcon : System.Windows.Forms.ApplicationContext
{
	#region Member Data
	private IContainer m_oComponents = null;
	private NotifyIcon m_oNotifyIcon = null;
	private System.Windows.Forms.Timer m_oTimerShowMenu = null;
	/// <summary>
	/// Added to the system double-click time for the menu timer, so a single left click opens the
	/// menu only after a double click can no longer follow.
	/// </summary>
	private const int mc_iDblClickMenuSuppressExtraMarginMilliseconds = 70;
	private const string mc_sMenuItemExitTitle = "&Exit";
	#endregion

	#region Events
	/// <summary>
	/// Raised on a double click of the tray icon, after the pending single-click menu has been
	/// cancelled.
	/// </summary>
	public event Action EvtOnMouseDouble;
	#endregion

	#region Methods
	public AppContextNotifyIcon(Icon oIcon, string sToolTip, Func<MenuItem[]> delGetMenuItems)
	{
		if(oIcon == null) throw new Exception("Error in AppContextNotifyIcon.AppContextNotifyIcon(): invalid (null) Icon argument.");
		if(delGetMenuItems == null) throw new Exception("Error in AppContextNotifyIcon.AppContextNotifyIcon(): invalid (null) GetMenuItems argument.");

		m_oComponents = new Container(); // !!YOU CANNOT REMOVE THIS-IT MUST BE IN SOME ROOT LIFE-ENDS-WITH-APP CONTAINER - OTHERWISE THE NOTIFYICON WILL DISAPPEAR!!!
		m_oNotifyIcon = new NotifyIcon(m_oComponents);
		m_oNotifyIcon.ContextMenuStrip = new ContextMenuStrip();
		m_oNotifyIcon.Icon = oIcon;
		m_oNotifyIcon.Text = sToolTip;
		m_oNotifyIcon.Visible = true;
		// The click handlers use the timer field that is assigned at the end of the constructor,
		// so they rely on no click arriving before construction finishes.
		m_oNotifyIcon.DoubleClick += new EventHandler(
			delegate(Object oSender, EventArgs oEvtArgs)
			{
				m_oTimerShowMenu.Stop();
				if(EvtOnMouseDouble != null) EvtOnMouseDouble();
			});
		m_oNotifyIcon.MouseClick += new MouseEventHandler(
			delegate(Object oSender, MouseEventArgs oArgs)
			{
				if(oArgs.Button == MouseButtons.Left)
				{
					m_oTimerShowMenu.Start();
				}
			});

		// The items are rebuilt on every opening from the delegate. A null result leaves only
		// Exit, while an empty array gives a separator followed by Exit.
		m_oNotifyIcon.ContextMenuStrip.Opening += new CancelEventHandler(
			delegate(Object oSender, CancelEventArgs oEvtArgs)
			{
				oEvtArgs.Cancel = false;
				m_oNotifyIcon.ContextMenuStrip.Items.Clear();
				MenuItem[] aoMenuItems = delGetMenuItems();
				if(aoMenuItems != null)
				{
					foreach(MenuItem oMenuItem in aoMenuItems)
						m_oNotifyIcon.ContextMenuStrip.Items.Add(Convert2ToolStripItem(oMenuItem, 1));
					m_oNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripSeparator());
				}
				m_oNotifyIcon.ContextMenuStrip.Items.Add(new ToolStripMenuItem(mc_sMenuItemExitTitle, null,
					new EventHandler(
					delegate(Object oSender2, EventArgs oEvtArgs2)
					{
						this.ExitThread();
					})));
			});
	
		m_oTimerShowMenu = new System.Windows.Forms.Timer();
		// For example, a 500 ms system double-click time gives a 570 ms interval.
		m_oTimerShowMenu.Interval = mc_iDblClickMenuSuppressExtraMarginMilliseconds + SystemInformation.DoubleClickTime;
		m_oTimerShowMenu.Enabled = false;
		m_oTimerShowMenu.Tick += new EventHandler(
			delegate(Object oSource, EventArgs oArgs)
			{
				m_oTimerShowMenu.Stop();
				// Stopping first makes each click open the menu once; the non-public
				// ShowContextMenu opens the ContextMenuStrip, so the Opening handler rebuilds the
				// items here too.
				typeof(NotifyIcon).GetMethod("ShowContextMenu", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(m_oNotifyIcon, null);
			});
	}

	protected override void Dispose(bool bDisposing)
	{
		if(bDisposing)
		{
			m_oTimerShowMenu.Stop();
			m_oTimerShowMenu.Dispose();
			if(m_oComponents != null) m_oComponents.Dispose();
			if(m_oNotifyIcon != null) m_oNotifyIcon.Dispose();
		}
	}

	public void ShowNotifyIconAlert(string sMessage, string sTitle, int iDurationMillisec)
	{
		m_oNotifyIcon.BalloonTipText = sMessage;
		m_oNotifyIcon.BalloonTipTitle = sTitle;
		m_oNotifyIcon.ShowBalloonTip(iDurationMillisec);
	}
	#endregion

	#region SubClasses
	/// <summary>
	/// Describes one menu entry. The public constructors set an action or sub-items, never both,
	/// and an entry with neither becomes a disabled item.
	/// </summary>
	public class MenuItem
	{
		public string MenuTitle = null;
		public Image MenuIcon = null;
		public Action MenuAction = null;
		public MenuItem[] SubItems = null;
		private MenuItem(string sMenuTitle, Image oMenuIcon, Action oMenuAction, MenuItem[] aoSubItems)
		{
			MenuTitle = sMenuTitle;
			MenuIcon = oMenuIcon;
			MenuAction = oMenuAction;
			SubItems = aoSubItems;
		}
		public MenuItem(string sMenuTitle, Image oMenuIcon, Action oMenuAction) : this(sMenuTitle,oMenuIcon,oMenuAction,null)
		{}
		public MenuItem(string sMenuTitle, Action oMenuAction) : this(sMenuTitle,null,oMenuAction,null)
		{}
		public MenuItem(string sMenuTitle, Image oMenuIcon, MenuItem[] oSubItems) : this(sMenuTitle,oMenuIcon,null,oSubItems)
		{}
		public MenuItem(string sMenuTitle, MenuItem[] oSubItems) : this(sMenuTitle,null,null,oSubItems)
		{}
		public MenuItem(string sMenuTitle, Image oMenuIcon) : this(sMenuTitle,oMenuIcon,null,null)
		{}
		public MenuItem(string sMenuTitle) : this(sMenuTitle,null,null,null)
		{}
	}
	/// <summary>
	/// Null entries become separators. Entries with sub-items become submenus while the limit is
	/// above zero; otherwise they become leaves that run MenuAction on click, or disabled leaves
	/// when it is null. A negative limit throws.
	/// </summary>
	private static ToolStripItem Convert2ToolStripItem(MenuItem oMenuItem, int iMaxMenuSubLevels)
	{
		if(iMaxMenuSubLevels < 0) throw new Exception("Error in AppContextNotifyIcon.MenuItem.Convert2ToolStripItem(): invalid (negative) MaxMenuSubLevels argument.");
		if(oMenuItem == null) return new ToolStripSeparator();
		if(oMenuItem.SubItems == null || iMaxMenuSubLevels == 0)
		{
			if(oMenuItem.MenuAction != null)
			{
				return new ToolStripMenuItem(oMenuItem.MenuTitle, oMenuItem.MenuIcon,
					new EventHandler(
				delegate(Object oSender2, EventArgs oEvtArgs2)
				{
					oMenuItem.MenuAction();
				}));
			}
			else
			{
				return new ToolStripMenuItem(oMenuItem.MenuTitle, oMenuItem.MenuIcon){Enabled=false};
			}
		}
		else
		{
			ToolStripItem[] aSubs = new ToolStripItem[oMenuItem.SubItems.Length];
			for(int i=0; i<oMenuItem.SubItems.Length; i++) aSubs[i] = Convert2ToolStripItem(oMenuItem.SubItems[i], iMaxMenuSubLevels-1);
			return new ToolStripMenuItem(oMenuItem.MenuTitle, oMenuItem.MenuIcon, aSubs);
		}
	}
	#endregion
}
}
