// Stand-in for the RAPID program view TAC (TpsViewRapid.dll), another product: a plain view
// that names itself, so that TAF has a view to host; it leaves a strip of the background free.
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Tps.StandIns;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The RAPID program view.
    /// </summary>
    public class TpsViewRapid : StandInView
    {
        private static int _instances;

        /// <summary>
        /// Creates the view, numbered so that its instances can be told apart.
        /// </summary>
        public TpsViewRapid()
        {
            Text = "TpsViewRapid " + Interlocked.Increment(ref _instances);
        }

        /// <summary>
        /// Gets the child windows that the view shows.
        /// </summary>
        public IEnumerable<object> GetChildWindows()
        {
            foreach (Control child in Controls)
            {
                yield return child;
            }
        }

        /// <summary>
        /// Gets the name of the view: its type.
        /// </summary>
        public override string ToString()
        {
            return GetType().FullName;
        }
    }
}
