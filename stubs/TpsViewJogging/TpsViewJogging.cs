// Stand-in for the jogging view TAC (TpsViewJogging.dll), another product: a plain view
// that names itself, so that TAF has the standard view Jogging to host.
using DRAVEVIO.Robotics.Tps.StandIns;

namespace DRAVEVIO.Robotics.Tps.Controls
{
    /// <summary>
    /// The jogging view.
    /// </summary>
    public class TpsViewJogging : StandInView
    {
    }
}
