// Shared by the stand-in views of other products (stubs/TpsView*): a plain view that paints its
// name, compiled into each stand-in assembly.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.StandIns
{
    /// <summary>
    /// A plain view that names itself, so that TAF has a view to host.
    /// </summary>
    public class StandInView : Control
    {
        /// <summary>
        /// Creates the view, named after its type.
        /// </summary>
        public StandInView()
        {
            Size = new Size(640, 300);
            BackColor = Color.LightSteelBlue;
            Text = GetType().Name;
        }

        /// <summary>
        /// Paints the name of the view.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawString(Text, Font, Brushes.Black, 20, 20);
        }
    }
}
