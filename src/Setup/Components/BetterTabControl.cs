using System.Drawing;
using System.Windows.Forms;

namespace RALRITIA.Setup.Components
{
    /// <summary>
    /// Tab control whose tab headers are hidden: the pages cover the whole control and
    /// the wizard moves between them in code (Back/Next) only.
    /// </summary>
    public class BetterTabControl : TabControl
    {
        /// <summary>
        /// The pages get the whole client area, so no header row or border is left visible.
        /// </summary>
        public override Rectangle DisplayRectangle
        {
            get { return ClientRectangle; }
        }
    }
}
