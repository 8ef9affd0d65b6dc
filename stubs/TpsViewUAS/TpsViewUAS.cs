// Stand-in for the user authorization view TAC (TpsViewUAS.dll), another product: a plain view
// that names itself, so that TAF has the standard view Auth to host.
using DRAVEVIO.Robotics.Tps.StandIns;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The user authorization view.
    /// </summary>
    public class TpsViewUAS : StandInView
    {
    }
}
