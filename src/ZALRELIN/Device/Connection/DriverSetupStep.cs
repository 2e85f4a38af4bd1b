/*
 * Holds one step of a driver installation: which driver it belongs to, its position, the file to
 * run with its arguments, and flags for reboot, skipping, pre-install and bus drivers. The
 * eight-argument constructor does all the assignment, and the five-argument one forwards to it
 * with notneed, preinstall and isbusdriver set to false. IsInfDriver is worked out once, from the
 * file extension. IsLastStep and DriverArgs can be changed only inside the assembly, while NotNeed
 * and ForceInstall have public setters.
 */
using System;
using System.IO;

namespace ZALRELIN.Device.Connection
{
	/// <summary>
	/// 表示驱动程序安装时的一步操作
	/// </summary>
	public class DriverSetupStep
	{
		private int m_driverId;
		private string m_driverFileName;
		private string m_driverArgs;
		private bool m_needReboot;
		private bool m_notNeed;
		private bool m_preInstall;
		private bool m_isBusDriver;
		private int m_step;
		/// <summary>
		/// Neither constructor sets this field, so it stays false until the internal setter of
		/// IsLastStep assigns it.
		/// </summary>
		private bool m_isLastStep;
		private bool m_forceInstall;
		private bool m_isInfDriver;

		public DriverSetupStep(int driverId, int step,
		                       string driverFileName, string driverArgs, bool needReboot)
			: this(driverId, step, driverFileName, driverArgs,
			       needReboot, false, false, false)
		{
		}
		public DriverSetupStep(int driverId, int step,
		                       string driverFileName, string driverArgs, bool needReboot,
		                       bool notneed, bool preinstall, bool isbusdriver)
		{
			m_driverId = driverId;
			m_step = step;
			m_driverFileName = driverFileName;
			m_driverArgs = driverArgs;
			m_needReboot = needReboot;
			m_notNeed = notneed;
			m_preInstall = preinstall;
			m_isBusDriver = isbusdriver;
			// The extension is compared without its dot and ignoring case, so "setup.INF" gives
			// true and "setup.exe" or a name without an extension gives false; a null file name
			// makes GetExtension return null and TrimStart throw.
			m_isInfDriver = string.Equals(Path.GetExtension(driverFileName).TrimStart('.'),
			                              "inf", StringComparison.OrdinalIgnoreCase);
		}
		
		public int DriverId
		{
			get { return m_driverId; }
		}
		public int Step
		{
			get { return m_step; }
		}
		public bool IsLastStep
		{
			get { return m_isLastStep; }
			internal set { m_isLastStep = value; }
		}
		public string DriverFileName
		{
			get { return m_driverFileName; }
		}
		public string DriverArgs
		{
			get { return m_driverArgs; }
			internal set { m_driverArgs = value; }
		}
		public bool NeedReboot
		{
			get { return m_needReboot; }
		}
		public bool NotNeed
		{
			get { return m_notNeed; }
			set { m_notNeed = value; }
		}
		public bool Preinstall
		{
			get { return m_preInstall; }
		}
		public bool ForceInstall
		{
			get { return m_forceInstall; }
			set { m_forceInstall = value; }
		}
		public bool IsBusDriver
		{
			get { return m_isBusDriver; }
		}
		public bool IsInfDriver
		{
			get { return m_isInfDriver; }
		}
	}
}
