using System;
using System.Windows.Forms;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// Arguments of a click on a column of a list view row.
    /// </summary>
    public class ListViewColumnMouseEventArgs : EventArgs
    {
        public ListViewColumnMouseEventArgs(ListViewItem item)
        {
            Item = item;
        }

        public ListViewItem Item { get; }
    }
}
