// Stand-in for the backup and restore view TAC (TpsViewBackupAndRestore.dll), another product: a plain view
// that names itself, so that TAF has the standard view BackupRestore to host.
using DRAVEVIO.Robotics.Tps.StandIns;

namespace DRAVEVIO.Robotics.Tps.Views
{
    /// <summary>
    /// The backup and restore view.
    /// </summary>
    public class TpsViewBackupAndRestore : StandInView
    {
    }
}
