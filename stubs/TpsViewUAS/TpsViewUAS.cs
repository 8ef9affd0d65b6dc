// Stand-in for the user authorization view TAC (TpsViewUAS.dll), another product: a plain view
// that names itself, so that TAF has the standard view Auth to host.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The user authorization view.
    /// </summary>
    public class TpsViewUAS : Control
    {
        /// <summary>
        /// Creates the view.
        /// </summary>
        public TpsViewUAS()
        {
            Size = new Size(640, 300);
            BackColor = Color.LightSteelBlue;
            Text = "TpsViewUAS";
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
