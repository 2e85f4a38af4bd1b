using A;
using System;
using System.IO;
using System.Threading;
using ZALRELIN.Device;
using DORLAVIO.Zip;

namespace DeviceConnection
{
	/// <summary>
	/// Extracts a downloaded driver archive into a uniquely numbered folder under the vendor
	/// directory.
	/// </summary>
	internal class ResourceCopySync : YMN
	{
		private IDB driverFile;

		private string extractPath;

		private string sourcePath;

		public ResourceCopySync(IDB driverFile, string sourcePath, SyncCompletedHandler completed, object state)
			: base(completed, state)
		{
			this.driverFile = driverFile;
			this.sourcePath = sourcePath;
		}

		private static int seed = new Random(Environment.TickCount).Next();

		private static readonly object seedLock = new object();

		protected override bool I(object state)
		{
			return CopyResource(driverFile);
		}

		private bool CopyResource(IDB file)
		{
			string root = Path.Combine(OZW.Z.Z.I, file.VendorIdText);
			// The seed is advanced under a lock so that concurrent copies get different folder
			// numbers.
			object lockObject = seedLock;
			Monitor.Enter(lockObject);
			int number;
			try
			{
				number = new Random(seed).Next();
				seed = number;
			}
			finally
			{
				Monitor.Exit(lockObject);
			}
			extractPath = Path.Combine(root, PLB.I(Path.GetFileNameWithoutExtension(file.FileName), number.ToString()));
			// If the first password makes the zip library throw, the archive is extracted again
			// with the second password.
			try
			{
				bool extracted = Extract(OZW.Z.Z.DL);
				return extracted;
			}
			catch (ZipException)
			{
				return Extract(OZW.Z.Z.LL);
			}
		}

		private bool Extract(string password)
		{
			bool extracted = false;
			// Any earlier contents of the target folder are deleted first, so the extraction
			// starts from an empty folder.
			if (Directory.Exists(extractPath))
			{
				Directory.Delete(extractPath, recursive: true);
			}
			YMN unzip = UVM.I(sourcePath, extractPath, password);
			if (extracted = NB(unzip, StringTable.Get(44), IAN.WL, 1.0))
			{
				driverFile.ExtractDirectory = extractPath;
			}
			return extracted;
		}

		/// <summary>
		/// Tries the delete three times, waiting 3 seconds after each failure; the wait goes
		/// through the task when one is given.
		/// </summary>
		public bool DeleteExtractedFiles(GJN task)
		{
			for (int attempt = 0; attempt < 3; attempt++)
			{
				if (FYN.I(extractPath, true, 1))
				{
					return true;
				}
				if (task != null)
				{
					task.TB(3000);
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
