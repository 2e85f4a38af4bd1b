/*
 * Holds driver packages as two record types. USBDriverInfo describes a package for one vendor and
 * product id, OS version and bitness. DriverSetupStep describes one installer file with its
 * arguments and flags. Installers read steps through SetupSteps, and some flags stay settable so
 * install code can mark a step as not needed or forced. Beyond storage, the code only deletes a
 * local package folder and checks a step's file extension when the step is built.
 */
using System;
using ZALRELIN.Common;
using ZALRELIN.Device;

namespace DeviceConnection
{
	/// <summary>
	/// A driver package record. For a Local location the driver path is the folder of the driver
	/// url.
	/// </summary>
	public class USBDriverInfo
	{
		private int driverId;

		private int vid;

		private int pid;

		private A.DriverLocation location;

		private int osVersion;

		private int osBit;

		private string driverUrl;

		private string driverPath;

		private string name;

		private DriverSetupStep[] setupSteps;

		public USBDriverInfo(int driverId, int vid, int pid, string name, string driverUrl, A.DriverLocation location,
			int osVersion, int osBit, DriverSetupStep[] setupSteps)
		{
			this.driverId = driverId;
			this.vid = vid;
			this.pid = pid;
			this.name = name;
			this.driverUrl = driverUrl;
			this.location = location;
			this.osVersion = osVersion;
			this.osBit = osBit;
			this.setupSteps = setupSteps;
			// Only Local packages get a path from the constructor; for others DriverPath stays
			// null until it is set.
			if (location == A.DriverLocation.Local)
			{
				// Example: a url of C:\drv\pkg\setup.exe gives the folder C:\drv\pkg.
				driverPath = System.IO.Path.GetDirectoryName(driverUrl);
			}
		}

		public bool DeleteLocal(IAsyncTaskExecution task)
		{
			// Each failed try, the third included, is followed by a 3000 ms pause, so three
			// failures take about 9 s. The pause uses the task's Sleep when a task is given.
			for (int attempt = 0; attempt < 3; attempt++)
			{
				if (FileUtils.SafeDeleteDirectory(driverPath, true, 1))
				{
					return true;
				}
				if (task != null)
				{
					task.Sleep(3000);
				}
				else
				{
					System.Threading.Thread.Sleep(3000);
				}
			}
			return false;
		}

		public int DriverId
		{
			get
			{
				return driverId;
			}
		}

		public int VID
		{
			get
			{
				return vid;
			}
		}

		public string SVID
		{
			get
			{
				// Same value as VID, formatted with a format string taken from StringTable.
				return vid.ToString(StringTable.Get(421));
			}
		}

		public int PID
		{
			get
			{
				return pid;
			}
		}

		public string SPID
		{
			get
			{
				return pid.ToString(StringTable.Get(421));
			}
		}

		public string DriverUrl
		{
			get
			{
				return driverUrl;
			}
		}

		public string DriverPath
		{
			get
			{
				return driverPath;
			}
			set
			{
				driverPath = value;
			}
		}

		public string DriverFileName
		{
			get
			{
				// File name part of the url, computed on each call rather than stored.
				return System.IO.Path.GetFileName(driverUrl);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public A.DriverLocation Location
		{
			get
			{
				return location;
			}
		}

		public int OSVersion
		{
			get
			{
				return osVersion;
			}
		}

		public int OSBit
		{
			get
			{
				return osBit;
			}
		}

		public DriverSetupStep[] SetupSteps
		{
			get
			{
				return setupSteps;
			}
		}
	}

	public class DriverSetupStep
	{
		private int driverId;

		private string driverFileName;

		private string driverArgs;

		private bool needReboot;

		private bool notNeed;

		private bool preInstall;

		private bool isBusDriver;

		private int step;

		private bool isLastStep;

		private bool forceInstall;

		private bool isInfDriver;

		public DriverSetupStep(int driverId, int step, string driverFileName, string driverArgs, bool needReboot)
			: this(driverId, step, driverFileName, driverArgs, needReboot, false, false, false)
		{
		}

		public DriverSetupStep(int driverId, int step, string driverFileName, string driverArgs, bool needReboot, bool notNeed,
			bool preInstall, bool isBusDriver)
		{
			this.driverId = driverId;
			this.step = step;
			this.driverFileName = driverFileName;
			this.driverArgs = driverArgs;
			this.needReboot = needReboot;
			this.notNeed = notNeed;
			this.preInstall = preInstall;
			this.isBusDriver = isBusDriver;
			// The extension is compared without its dot and ignoring case. isInfDriver is the only
			// value derived here; isLastStep and forceInstall start false.
			this.isInfDriver = string.Equals(global::System.IO.Path.GetExtension(driverFileName).TrimStart('.'), StringTable.Get(9746), StringComparison.OrdinalIgnoreCase);
		}

		public int DriverId
		{
			get
			{
				return driverId;
			}
		}

		public int Step
		{
			get
			{
				return step;
			}
		}

		public bool IsLastStep
		{
			get
			{
				return isLastStep;
			}
			// IsLastStep and DriverArgs can be set only inside this assembly.
			internal set
			{
				isLastStep = value;
			}
		}

		public string DriverFileName
		{
			get
			{
				return driverFileName;
			}
		}

		public string DriverArgs
		{
			get
			{
				return driverArgs;
			}
			internal set
			{
				driverArgs = value;
			}
		}

		public bool NeedReboot
		{
			get
			{
				return needReboot;
			}
		}

		public bool NotNeed
		{
			get
			{
				return notNeed;
			}
			// Settable from outside after construction, so a step's flag may change while the
			// package is shared.
			set
			{
				notNeed = value;
			}
		}

		public bool Preinstall
		{
			get
			{
				return preInstall;
			}
		}

		public bool ForceInstall
		{
			get
			{
				return forceInstall;
			}
			set
			{
				forceInstall = value;
			}
		}

		public bool IsBusDriver
		{
			get
			{
				return isBusDriver;
			}
		}

		public bool IsInfDriver
		{
			get
			{
				return isInfDriver;
			}
		}
	}
}
