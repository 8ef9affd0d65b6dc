// Stand-in for the RAPID data view TAC (TpsViewRapidData.dll), another product: a plain view
// that names itself, so that TAF has the standard view RapidData to host.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The RAPID data view.
    /// </summary>
    public class TpsViewRapidData : Control
    {
        /// <summary>
        /// Creates the view.
        /// </summary>
        public TpsViewRapidData()
        {
            Size = new Size(640, 300);
            BackColor = Color.LightSteelBlue;
            Text = "TpsViewRapidData";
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
