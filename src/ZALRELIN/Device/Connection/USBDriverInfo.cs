/*
 * Describes one USB driver package for a VID/PID pair and an OS version and bitness, together with
 * its DriverSetupStep array, and can delete the package's local directory. For a Local package the
 * directory comes from the URL, read as a file path; for other locations DriverPath stays null
 * until it is assigned.
 */
using System.IO;

using ZALRELIN.Common;

namespace ZALRELIN.Device.Connection
{
	public class USBDriverInfo
	{
		private int m_driverId;
		private int m_vid;
		private int m_pid;
		private DriverLocation m_location;
		private int m_osversion;
		private int m_osbit;
		private string m_driverUrl;
		private string m_driverPath;
		private string m_name;
		/// <summary>
		/// The caller's array is stored as given, and SetupSteps returns that same reference.
		/// </summary>
		private DriverSetupStep[] m_setupSteps;

		public USBDriverInfo(int driverId, int vid, int pid, string name, string driverUrl, DriverLocation location,
			int osversion, int osbit, DriverSetupStep[] steps)
		{
			m_driverId = driverId;
			m_vid = vid;
			m_pid = pid;
			m_name = name;
			m_driverUrl = driverUrl;
			m_location = location;
			m_osversion = osversion;
			m_osbit = osbit;
			m_setupSteps = steps;
			
			if (location == DriverLocation.Local) {
				// Example: a local URL of drivers\pkg\setup.inf gives the DriverPath drivers\pkg,
				// while DriverFileName gives setup.inf.
				m_driverPath = Path.GetDirectoryName(driverUrl);
			}
		}

		/// <summary>
		/// 删除本地系统上的驱动程序。
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		public bool DeleteLocal(IAsyncTaskExecution task)
		{
			// Makes up to three attempts with a 3 s pause after each failure, using the task's
			// Sleep when a task is given; it returns false after the third failure, about 9 s in.
			for (int i = 0; i < 3; ++i) {
				if (FileUtils.SafeDeleteDirectory(m_driverPath, true, 1)) {
					return true;
				}
				if (task != null) {
					task.Sleep(3000);
				}
				else {
					System.Threading.Thread.Sleep(3000);
				}
			}
			return false;
		}
		
		/// <summary>
		/// 驱动程序在数据库中的标识 ID
		/// </summary>
		public int DriverId
		{
			get { return m_driverId; }
		}
		/// <summary>
		/// 设备 VID
		/// </summary>
		public int VID
		{
			get { return m_vid; }
		}
		public string SVID
		{
			// Lowercase hexadecimal padded to four digits, so a VID of 255 gives "00ff"; SPID
			// formats the PID the same way.
			get { return m_vid.ToString("x4"); }
		}
		/// <summary>
		/// 设备 PID
		/// </summary>
		public int PID
		{
			get { return m_pid; }
		}
		public string SPID
		{
			get { return m_pid.ToString("x4"); }
		}
		/// <summary>
		/// 驱动程序包下载地址
		/// </summary>
		public string DriverUrl
		{
			get { return m_driverUrl; }
		}
		/// <summary>
		/// 驱动程序解压目录
		/// </summary>
		public string DriverPath
		{
			get { return m_driverPath; }
			set { m_driverPath = value; }
		}
		public string DriverFileName
		{
			get { return Path.GetFileName(m_driverUrl); }
		}
		public string Name
		{
			get { return m_name; }
		}
		public DriverLocation Location
		{
			get { return m_location; }
		}
		public int OSVersion
		{
			get { return m_osversion; }
		}
		public int OSBit
		{
			get { return m_osbit; }
		}
		public DriverSetupStep[] SetupSteps
		{
			get { return m_setupSteps; }
		}
	}
}
