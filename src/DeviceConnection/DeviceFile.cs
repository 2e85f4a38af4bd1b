using A;
using System;

namespace DeviceConnection
{
	/// <summary>
	/// A driver package record. For kind JDB.I the extract directory is the folder of the file
	/// path.
	/// </summary>
	public class IDB
	{
		private int id;

		private int vendorId;

		private int productId;

		private JDB kind;

		private int version;

		private int subVersion;

		private string filePath;

		private string extractDirectory;

		private string name;

		private MDB[] files;

		public IDB(int I, int Z, int DL, string LL, string WL, JDB QL, int BL, int VL, MDB[] OL)
		{
			id = I;
			vendorId = Z;
			productId = DL;
			name = LL;
			filePath = WL;
			kind = QL;
			version = BL;
			subVersion = VL;
			files = OL;
			if (QL == JDB.I)
			{
				extractDirectory = System.IO.Path.GetDirectoryName(WL);
			}
		}

		/// <summary>
		/// Tries three times, waiting 3 seconds after each failure.
		/// </summary>
		public bool DeleteDirectory(GJN task)
		{
			for (int attempt = 0; attempt < 3; attempt++)
			{
				if (FYN.I(extractDirectory, true, 1))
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

		public int Id
		{
			get
			{
				return id;
			}
		}

		public int VendorId
		{
			get
			{
				return vendorId;
			}
		}

		public string VendorIdText
		{
			get
			{
				return vendorId.ToString(StringTable.Get(421));
			}
		}

		public int ProductId
		{
			get
			{
				return productId;
			}
		}

		public string ProductIdText
		{
			get
			{
				return productId.ToString(StringTable.Get(421));
			}
		}

		public string FilePath
		{
			get
			{
				return filePath;
			}
		}

		public string ExtractDirectory
		{
			get
			{
				return extractDirectory;
			}
			set
			{
				extractDirectory = value;
			}
		}

		public string FileName
		{
			get
			{
				return System.IO.Path.GetFileName(filePath);
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public JDB Kind
		{
			get
			{
				return kind;
			}
		}

		public int Version
		{
			get
			{
				return version;
			}
		}

		public int SubVersion
		{
			get
			{
				return subVersion;
			}
		}

		public MDB[] Files
		{
			get
			{
				return files;
			}
		}
	}

	public class MDB
	{
		private int id;

		private string fileName;

		private string path;

		private bool isRequired;

		private bool isEnabled;

		private bool isOptional;

		private bool isSystem;

		private int order;

		private bool isHandled;

		private bool isDone;

		private bool hasKnownExtension;

		public MDB(int I, int Z, string DL, string LL, bool WL)
			: this(I, Z, DL, LL, WL, false, false, false)
		{
		}

		public MDB(int I, int Z, string DL, string LL, bool WL, bool QL, bool BL, bool VL)
		{
			id = I;
			order = Z;
			fileName = DL;
			path = LL;
			isRequired = WL;
			isEnabled = QL;
			isOptional = BL;
			isSystem = VL;
			// The extension is compared without its dot and ignoring case.
			this.hasKnownExtension = string.Equals(global::System.IO.Path.GetExtension(DL).TrimStart('.'), StringTable.Get(9746), StringComparison.OrdinalIgnoreCase);
		}

		public int Id
		{
			get
			{
				return id;
			}
		}

		public int Order
		{
			get
			{
				return order;
			}
		}

		public bool IsHandled
		{
			get
			{
				return isHandled;
			}
			internal set
			{
				isHandled = value;
			}
		}

		public string FileName
		{
			get
			{
				return fileName;
			}
		}

		public string Path
		{
			get
			{
				return path;
			}
			internal set
			{
				path = value;
			}
		}

		public bool IsRequired
		{
			get
			{
				return isRequired;
			}
		}

		public bool IsEnabled
		{
			get
			{
				return isEnabled;
			}
			set
			{
				isEnabled = value;
			}
		}

		public bool IsOptional
		{
			get
			{
				return isOptional;
			}
		}

		public bool IsDone
		{
			get
			{
				return isDone;
			}
			set
			{
				isDone = value;
			}
		}

		public bool IsSystem
		{
			get
			{
				return isSystem;
			}
		}

		public bool HasKnownExtension
		{
			get
			{
				return hasKnownExtension;
			}
		}
	}
}
