using System.Collections.Generic;
using System.Windows.Forms;

namespace RALRITIA.Setup.Helpers
{
    /// <summary>
    /// Adds button columns to a details list view: a click on a button column's cell raises the column's Click with its row.
    /// </summary>
    public class ListViewExtender
    {
        private readonly ListView listView;
        private readonly Dictionary<int, ListViewButtonColumn> columns = new Dictionary<int, ListViewButtonColumn>();

        public ListViewExtender(ListView listView)
        {
            this.listView = listView;
            // Clicks on sub-items only hit a row when the whole row is selectable.
            listView.FullRowSelect = true;
            listView.MouseClick += ListView_MouseClick;
            listView.ColumnWidthChanging += ListView_ColumnWidthChanging;
        }

        public void AddColumn(ListViewButtonColumn column)
        {
            columns[column.ColumnIndex] = column;
        }

        private void ListView_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            ListViewHitTestInfo hit = listView.HitTest(e.Location);
            if (hit.Item == null || hit.SubItem == null)
                return;
            ListViewButtonColumn column;
            if (columns.TryGetValue(hit.Item.SubItems.IndexOf(hit.SubItem), out column))
                column.OnClick(hit.Item);
        }

        private void ListView_ColumnWidthChanging(object sender, ColumnWidthChangingEventArgs e)
        {
            ListViewButtonColumn column;
            if (columns.TryGetValue(e.ColumnIndex, out column) && column.FixedWidth)
            {
                e.NewWidth = listView.Columns[e.ColumnIndex].Width;
                e.Cancel = true;
            }
        }
    }
}
