using System;
using System.Windows.Forms;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// A list view column whose cells act as buttons (the cell text is the button text).
    /// </summary>
    public class ListViewButtonColumn
    {
        public ListViewButtonColumn(int columnIndex)
        {
            ColumnIndex = columnIndex;
        }

        internal int ColumnIndex { get; }

        /// <summary>
        /// When set, the user cannot resize the column.
        /// </summary>
        public bool FixedWidth { get; set; }

        public event EventHandler<ListViewColumnMouseEventArgs> Click;

        internal void OnClick(ListViewItem item)
        {
            Click?.Invoke(this, new ListViewColumnMouseEventArgs(item));
        }
    }
}
