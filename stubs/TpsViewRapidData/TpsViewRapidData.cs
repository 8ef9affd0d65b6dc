// Stand-in for the RAPID data view TAC (TpsViewRapidData.dll), another product: a plain view
// that names itself, so that TAF has the standard view RapidData to host.
using DRAVEVIO.Robotics.Tps.StandIns;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The RAPID data view.
    /// </summary>
    public class TpsViewRapidData : StandInView
    {
    }
}
