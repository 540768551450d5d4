/*
 * Subclasses VScrollBar with no added behavior; its constructor only runs the base constructor.
 */
using System.Windows.Forms;
using System.Runtime.ConstrainedExecution;

namespace SeldeTec.SuperList.Utility
{
    public class CustomVScrollBar : VScrollBar
    {
        public CustomVScrollBar()
            : base()
        {
        }
    }
}
