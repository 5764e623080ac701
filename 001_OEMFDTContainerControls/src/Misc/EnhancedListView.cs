/*
 * A ListView that forces a full repaint on every horizontal or vertical scroll message on Windows
 * NT 5.x other than 5.0; otherwise it behaves like a normal list view.
 */
using System;
using System.Windows.Forms;

namespace OEMFDTContainer.Controls.Misc
{
    public class EnhancedListView : ListView
    {
        private const int WmHscroll = 0x0114;
        private const int WmVscroll = 0x0115;

        private readonly bool _isRunningXp;

        public EnhancedListView()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            // The check runs once per control. Example: versions 5.1 and 5.2 match, while 5.0 and
            // 6.x do not.
            _isRunningXp = ((osInfo.Platform == PlatformID.Win32NT) && (osInfo.Version.Major == 5) && (osInfo.Version.Minor != 0));
        }

        protected override void WndProc(ref Message msg)
        {
            // handle scroll controls if displaying a list view with scroll bars
            if ((msg.Msg == WmHscroll) || (msg.Msg == WmVscroll))
            {
                if (_isRunningXp)
                {
                    // The whole control is marked for redraw before the base class handles the
                    // scroll itself.
                    Invalidate();
                }
            }

            base.WndProc(ref msg);
        }
    }
}
