// Stand-in for the backup and restore view TAC (TpsViewBackupAndRestore.dll), another product: a plain view
// that names itself, so that TAF has the standard view BackupRestore to host.
using System.Drawing;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The backup and restore view.
    /// </summary>
    public class TpsViewBackupAndRestore : Control
    {
        /// <summary>
        /// Creates the view.
        /// </summary>
        public TpsViewBackupAndRestore()
        {
            Size = new Size(640, 300);
            BackColor = Color.LightSteelBlue;
            Text = "TpsViewBackupAndRestore";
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
