using System.Windows.Forms;

namespace RALRITIA.Setup.Components
{
    /// <summary>
    /// Tree view of the application groups and their applications on the first wizard page.
    /// </summary>
    public class NativeTreeView : TreeView
    {
        public NativeTreeView()
        {
            this.HideSelection = false;
            this.FullRowSelect = true;
            this.ShowLines = false;
        }
    }
}
