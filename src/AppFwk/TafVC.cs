using System;
using System.Diagnostics;
using System.Windows.Forms;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using DRAVEVIO.Robotics.WinCore.TPAppFwk;

namespace DRAVEVIO.Robotics.WinCore.TPAppFwk
{

	/// <summary>
	///	This class provides an execution environment for TPApplication process 
	///	with no User Interface or Window Handling capability
	/// </summary>
	public class TafVC : TafApp
	{
		#region Constructors

		/// <summary>
		///	TafVC Constructor
		/// </summary>
		public TafVC(String appConfigFilePath)
			: base(appConfigFilePath)
		{
			NetTrace.Write("\n[TafVC] Configuration: '{0}' [{1} ms]\n", appConfigFilePath, Environment.TickCount);
			NetTrace.Write("[TafVC] Runtime version: {0}\n",Environment.Version.ToString());
		}


		#endregion

		#region Properties

		/// <summary>
		///	Gets virtual main frame
		/// </summary>
		public Form MainVCform
		{
			get
			{
				return _MainFrame;
			}
		}

		#endregion

		/// <summary>
		/// Launches the debugger and breaks into it during execution of the virtual GTPU
		/// </summary>
		public void DebugVirtualGTPU()
		{
			System.Diagnostics.Debugger.Launch();
			// Launch attaches a debugger first, then Break stops execution here.
			System.Diagnostics.Debugger.Break();
		}

		/// <summary>
		/// Get/Set the device version 
		/// </summary>
		/// <returns>Integer representing the device version (platform index plus one)</returns>
		public int DeviceVersion
		{
			get
			{
				// The platform index is offset by one, so index 1 reads as version 2.
				return (int)DclBase.Platform + 1;
			}
			set
			{
				// Only versions 2 and 3 are applied; any other value is ignored without error, and
				// the platform keeps its previous setting.
				if (value > 1 && value < 4)
				{
					// This is the inverse of the getter, so version 3 selects platform index 2.
					DclBase.Platform = (DevicePlatform)(value - 1);
				}
			}
		}
	}
}
