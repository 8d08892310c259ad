/*
 * Wraps a Windows Forms NotifyIcon for WPF code. Double clicks and balloon settings pass straight
 * through, and a right mouse-up opens the given WPF ContextMenu at the pointer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Forms = System.Windows.Forms;

namespace CalmeRel
{
    /// <summary>
    /// The tray icon: a Windows Forms NotifyIcon with its icon from a pack URI, a WPF context menu
    /// on right click, and balloon tips.
    /// </summary>
    public class NotifyIconEx : IDisposable
    {
        private readonly Forms.NotifyIcon _notifyIcon;
        private readonly ContextMenu _contextMenu;

        /// <summary>
        /// Handlers are attached to the inner NotifyIcon, so the sender they receive is that
        /// NotifyIcon.
        /// </summary>
        public event EventHandler DoubleClick
        {
            add => _notifyIcon.DoubleClick += value;
            remove => _notifyIcon.DoubleClick -= value;
        }

        public NotifyIconEx(Uri iconUri, string text, ContextMenu contextMenu)
        {
            _contextMenu = contextMenu;
            using var iconStream = Application.GetResourceStream(iconUri).Stream;
            // Visible is set at creation, so the icon shows in the tray as soon as it is built.
            _notifyIcon = new Forms.NotifyIcon
            {
                Icon = new System.Drawing.Icon(iconStream),
                Text = text,
                Visible = true
            };
            _notifyIcon.MouseUp += NotifyIcon_MouseUp;
        }

        public ToolTipIconEx BalloonTipIcon
        {
            get => (ToolTipIconEx)_notifyIcon.BalloonTipIcon;
            // The casts map by number, so ToolTipIconEx's values must match Forms.ToolTipIcon's.
            set => _notifyIcon.BalloonTipIcon = (Forms.ToolTipIcon)value;
        }

        public string BalloonTipTitle
        {
            get => _notifyIcon.BalloonTipTitle;
            set => _notifyIcon.BalloonTipTitle = value;
        }

        public string BalloonTipText
        {
            get => _notifyIcon.BalloonTipText;
            set => _notifyIcon.BalloonTipText = value;
        }

        public bool Visible
        {
            get => _notifyIcon.Visible;
            set => _notifyIcon.Visible = value;
        }

        /// <summary>
        /// Shows the current title, text and icon, so set those first; timeout is in milliseconds.
        /// </summary>
        public void ShowBalloonTip(int timeout) => _notifyIcon.ShowBalloonTip(timeout);

        public void Dispose()
        {
            _notifyIcon.MouseUp -= NotifyIcon_MouseUp;
            // Disposing the NotifyIcon takes the icon out of the tray.
            _notifyIcon.Dispose();
        }

        private void NotifyIcon_MouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right)
                return;

            _contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            _contextMenu.IsOpen = true;
        }
    }
}
