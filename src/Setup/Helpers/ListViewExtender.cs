using System.Collections.Generic;
using System.Windows.Forms;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// Adds button columns to a details list view: a click on a button column's cell raises the column's Click with its row.
    /// </summary>
    public class ListViewExtender
    {
        private readonly ListView _listView;
        private readonly Dictionary<int, ListViewButtonColumn> _columns = new Dictionary<int, ListViewButtonColumn>();

        public ListViewExtender(ListView listView)
        {
            _listView = listView;
            // Clicks on sub-items only hit a row when the whole row is selectable.
            _listView.FullRowSelect = true;
            _listView.MouseClick += ListView_MouseClick;
            _listView.ColumnWidthChanging += ListView_ColumnWidthChanging;
        }

        public void AddColumn(ListViewButtonColumn column)
        {
            _columns[column.ColumnIndex] = column;
        }

        private void ListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            ListViewHitTestInfo hit = _listView.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;
            ListViewButtonColumn column;
            if (_columns.TryGetValue(hit.Item.SubItems.IndexOf(hit.SubItem), out column))
                column.OnClick(hit.Item);
        }

        private void ListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            ListViewButtonColumn column;
            if (_columns.TryGetValue(e.ColumnIndex, out column) && column.FixedWidth)
            {
                e.NewWidth = _listView.Columns[e.ColumnIndex].Width;
                e.Cancel = true;
            }
        }
    }
}
