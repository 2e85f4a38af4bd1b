/*
 * Unpacks a driver zip archive into a new folder under the drivers path for the device's SVID, as
 * an AsyncTask whose OnWork runs the extraction. The folder name ends in a pseudo-random number
 * from a chain shared by all instances. If the current password raises ZipException, extraction is
 * retried with the old password. On success the driver's DriverPath points at the folder, and
 * DeleteExtractedFiles removes it later.
 */
using DeviceConnection;
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ZALRELIN.Common;
using ZALRELIN.Configuration;

namespace ZALRELIN.Device.Connection
{
	internal class ResourceCopySync : AsyncTask
	{
		private USBDriverInfo driverFile;

		/// <summary>
		/// Set by CopyResource, so it stays null until OnWork has run.
		/// </summary>
		private string extractPath;

		private string sourcePath;

		public ResourceCopySync(USBDriverInfo driverFile, string sourcePath, SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.driverFile = driverFile;
			this.sourcePath = sourcePath;
		}

		private static int seed = new Random(Environment.TickCount).Next();

		private static readonly object seedLock = new object();

		protected override bool OnWork(object state)
		{
			return CopyResource(driverFile);
		}

		private bool CopyResource(USBDriverInfo file)
		{
			string root = Path.Combine(BaseConfig.Instance.Drivers.DriversPath, file.SVID);
			int number;
			// Under the lock, each call seeds Random with the last number drawn and stores the new
			// one, so concurrent tasks advance the chain one at a time.
			lock (seedLock)
			{
				number = new Random(seed).Next();
				seed = number;
			}
			// For example, DriverFileName "usb.zip" and number 123 give root/usb123.
			extractPath = Path.Combine(root, Path.GetFileNameWithoutExtension(file.DriverFileName) + number.ToString());
			try
			{
				return Extract(BaseConfig.Instance.Drivers.DriverZipPassword);
			}
			catch (ZipException)
			{
				// The second attempt uses the old password; a ZipException from it propagates to
				// the caller.
				return Extract(BaseConfig.Instance.Drivers.DriverZipOldPassword);
			}
		}

		private bool Extract(string password)
		{
			bool extracted = false;
			// Clears any earlier extraction, so the folder holds only this archive's files.
			if (Directory.Exists(extractPath))
			{
				Directory.Delete(extractPath, recursive: true);
			}
			AsyncTask unzip = UnZipFileTask.BuildUnZipFileTaskAction(sourcePath, extractPath, password);
			// The message is StringTable entry 44. DriverPath is set only when the unzip task
			// reports success.
			if (extracted = ExecuteTask(unzip, StringTable.Get(44), TaskStep.Decompress, 1.0))
			{
				driverFile.DriverPath = extractPath;
			}
			return extracted;
		}

		public bool DeleteExtractedFiles(IAsyncTaskExecution task)
		{
			// Makes up to three attempts and waits 3000 ms after each failed one, using the task's
			// Sleep when a task is given.
			for (int attempt = 0; attempt < 3; attempt++)
			{
				if (FileUtils.SafeDeleteDirectory(extractPath, true, 1))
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
	}
}
