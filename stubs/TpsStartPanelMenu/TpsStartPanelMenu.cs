// Stand-in for the start-panel menu TAC (TpsStartPanelMenu.dll), another product: pressed, it
// lists the configured start-panel entries and launches the one that the operator picks.
using System;
using System.Drawing;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Taf.Base;
using DRAVEVIO.Robotics.WinCore.TPAppFwk.Base;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The start-panel menu.
    /// </summary>
    public class TpsStartPanelMenu : Control, ITafTPAppControl
    {
        private object _site;

        /// <summary>
        /// Creates the menu button of the start panel.
        /// </summary>
        public TpsStartPanelMenu()
        {
            Size = new Size(90, 45);
            BackColor = Color.SteelBlue;
            ForeColor = Color.White;
            Text = "Menu";
            ContextMenuStrip = new ContextMenuStrip();
        }

        /// <summary>
        /// Takes the site and lists its start-panel entries.
        /// </summary>
        public void Install(object site, object initData)
        {
            _site = site;
            TacStartPanelInfos infos;
            ((ITafTPAppControlInfoSite)site).GetStartPanelTypes(out infos);
            foreach (TacLaunchInfo info in infos)
            {
                ToolStripItem item = ContextMenuStrip.Items.Add(info.TaskBarText);
                item.Tag = info;
                item.Click += new EventHandler(Entry_Click);
            }
        }

        private void Entry_Click(object sender, EventArgs e)
        {
            TacLaunchInfo info = (TacLaunchInfo)((ToolStripItem)sender).Tag;
            TacContainerContext containerContext;
            ((ITafSite)_site).LaunchTPAppControl(ref info, out containerContext);
        }

        /// <summary>
        /// Opens the list of entries under the button.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            ContextMenuStrip.Show(this, new Point(0, Height));
        }

        /// <summary>
        /// Paints the name of the button.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Text, Font, Brushes.White, 8, 15);
        }
    }
}
