// Stand-in for the jogging view TAC (TpsViewJogging.dll), another product: a plain view
// that names itself, so that TAF has the standard view Jogging to host.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The jogging view.
    /// </summary>
    public class TpsViewJogging : Control
    {
        /// <summary>
        /// Creates the view.
        /// </summary>
        public TpsViewJogging()
        {
            Size = new Size(640, 300);
            BackColor = Color.LightSteelBlue;
            Text = "TpsViewJogging";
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
