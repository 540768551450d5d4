using System;
using System.Windows.Forms;

namespace SeldeTec.Utility.Monitoring
{
    /// <summary>
    /// How long the user has left the application alone, watched through the message loop of the
    /// thread that first asks.
    /// </summary>
    public static class UserActivity
    {
        static DateTime _lastInput = DateTime.UtcNow;

        static UserActivity()
        {
            Application.AddMessageFilter(new InputFilter());
        }

        /// <summary>
        /// Seconds since the user's last keyboard or mouse input to the application.
        /// </summary>
        public static int LastInputTime
        {
            get { return (int)(DateTime.UtcNow - _lastInput).TotalSeconds; }
        }

        class InputFilter : IMessageFilter
        {
            const int WM_KEYFIRST = 0x0100, WM_KEYLAST = 0x0109;
            const int WM_MOUSEFIRST = 0x0200, WM_MOUSELAST = 0x020E;

            public bool PreFilterMessage(ref Message m)
            {
                if ((m.Msg >= WM_KEYFIRST && m.Msg <= WM_KEYLAST) || (m.Msg >= WM_MOUSEFIRST && m.Msg <= WM_MOUSELAST))
                    _lastInput = DateTime.UtcNow;
                return false;
            }
        }
    }
}
