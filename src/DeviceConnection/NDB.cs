using A;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// USB device that connects through a staged task and tracks the driver task in progress.
	/// </summary>
	public abstract class NDB : LUQ, HUQ, RUQ, IDisposable, IServiceProvider, IServiceContainer, TUQ, MUQ, AUQ
	{
		private XJN activeDriverTask;

		public NDB(LPB I)
			: base(I, GUQ.USB)
		{
		}

		public XJN LB(bool I)
		{
			YMN task = OB(I);
			bool started = task.PL();
			return task;
		}

		public YMN OB(bool I)
		{
			return YMN.YV<bool>(string.Empty, new ERN<bool>(NL), I, null, CDB.I);
		}

		/// <summary>
		/// Restarts the device node, waiting up to 30 s. On success it pauses 1 s and waits up to 3
		/// s for the device. When Z is set, monitoring is suspended and always resumed in the
		/// finally block.
		/// </summary>
		protected virtual bool NL(GJN I, bool Z)
		{
			JKN.I(string.Format(StringTable.Get(9175), ((TOB)DB).NL), MKN.Z);
			if (Z)
			{
				XW(JUQ.SL);
			}
			try
			{
				bool restarted = I.BB(DB.FY.Z(EOB.LL), 30000);
				if (restarted)
				{
					I.TB(1000);
					bool ready = OB(I, 3000);
				}
				if (restarted)
				{
					DB.FY.I(true);
					DB.BY();
				}
				return restarted;
			}
			finally
			{
				if (Z)
				{
					bool resumed = NW(true);
				}
			}
		}

		/// <summary>
		/// Polls in 20 ms waits until the time Z runs out or the task is cancelled; any result
		/// other than a timeout ends the loop.
		/// </summary>
		public bool OB(GJN I, int Z)
		{
			bool ready = false;
			int start = Environment.TickCount;
			while (Environment.TickCount - start < Z && (I == null || !((XJN)I).ZL))
			{
				NQB.PQB waitResult = NQB.I(((TOB)DB).NL, 20);
				ready = waitResult == NQB.PQB.I;
				if (waitResult != NQB.PQB.Timeout)
				{
					break;
				}
			}
			return ready;
		}

		protected virtual void WB(XJN I)
		{
			activeDriverTask = I;
		}

		protected virtual void QB(XJN I)
		{
			activeDriverTask = HLB.I;
		}

		/// <summary>
		/// Waits for the active driver task; returns true when there is none.
		/// </summary>
		public bool PB(GJN I, int Z)
		{
			bool finished = true;
			XJN task = activeDriverTask;
			if (task != null)
			{
				finished = ((I == null) ? task.VB(Z) : I.BB(task, Z));
			}
			return finished;
		}

		/// <summary>
		/// Shows the driver-ready step only when drivers were not needed; always returns true.
		/// </summary>
		public virtual bool WL(GJN I, bool Z)
		{
			if (I != null && !BQ && SQ != YUQ.NeedDrivers && SQ != YUQ.NeedUpdateDrivers)
			{
				bool shown = I.WB(StringTable.Get(2181), IAN.DriverReady);
			}
			return true;
		}

		public override YMN AL(FUQ I, IntPtr Z, SDB DL, SyncCompletedHandler LL, object WL)
		{
			return new XDB(this, I, Z, DL, LL, WL);
		}

		/// <summary>
		/// Each stage runs only if the previous one succeeded.
		/// </summary>
		protected override bool PL(GJN I, UOB Z)
		{
			bool ok = BL(I, CDB.I);
			if (ok)
			{
				DPB info = DB;
				ok = info.FY.DL(Z);
			}
			if (ok)
			{
				ok = base.PL(I, Z);
			}
			return ok;
		}

		public DPB DB
		{
			get
			{
				return (DPB)base.DB;
			}
		}

		/// <summary>
		/// Connection task: goes through debug enabling, driver install and connect, retrying while
		/// the device is not offline.
		/// </summary>
		public class XDB : YMN
		{
			private NDB device;

			private FUQ connectMode;

			private IntPtr windowHandle;

			private SDB options;

			private int driverProgressStart;

			private double driverProgressWeight;

			private YMN driverTask;

			public XDB(NDB I, FUQ Z, IntPtr DL, SDB LL, SyncCompletedHandler WL, object QL)
				: base(WL, QL)
			{
				device = I;
				connectMode = Z;
				windowHandle = DL;
				options = LL;
				// The handler is removed when the task completes, so the device keeps no reference to it.
				I.AQ += new ODB(OnStepTrace);
			}

			public override void DL()
			{
				base.DL();
				CancelDriverTask();
			}

			private void CancelDriverTask()
			{
				YMN task = driverTask;
				if (task != null)
				{
					((KMN)task).DL();
				}
			}

			protected override void IL(SyncCompletedEventArgs I)
			{
				base.IL(I);
				CancelDriverTask();
				device.AQ -= new ODB(OnStepTrace);
			}

			private void OnStepTrace(object sender, PDB e)
			{
				DUQ.I(device, e.Step);
			}

			private void StartDriverInstall(CUQ capabilities, double weight)
			{
				driverProgressStart = base.YV;
				driverProgressWeight = weight;
				driverTask = new DriverInstallTask(this, device, capabilities, windowHandle, new SyncCompletedHandler(OnDriverTaskCompleted), CDB.I);
				((KMN)driverTask).UB += new ProgressChangedEventHandler(OnDriverTaskProgress);
				((KMN)driverTask).StepChanged += new IAsyncTaskStepEventHandler(OnDriverTaskStepChanged);
				bool started = driverTask.PL();
				device.WB(driverTask);
			}

			private void OnDriverTaskCompleted(object sender, SyncCompletedEventArgs e)
			{
				base.YV();
				device.QB(driverTask);
				driverTask = null;
			}

			private void OnDriverTaskStepChanged(object sender, NAN e)
			{
				((KMN)this).QB(e);
			}

			private void OnDriverTaskProgress(object sender, ProgressChangedEventArgs e)
			{
				// Maps child progress into this task's range. With a start of 40 and a weight of
				// 0.5, 60% becomes 70. Progress only moves forward.
				int progress = driverProgressStart + (int)Math.Round(driverProgressWeight * e.ProgressPercentage);
				if (progress > base.YV)
				{
					base.IW(progress);
				}
			}

			private bool WaitDriverTask()
			{
				YMN task = driverTask;
				if (task != null)
				{
					return ((KMN)task).VB();
				}
				return false;
			}

			protected override bool I(object state)
			{
				// Returns at once when the device is already in the state the mode needs.
				switch (connectMode)
				{
					case FUQ.I:
					case FUQ.Z:
						if (device.SQ == YUQ.Ready || device.SQ == YUQ.Online)
						{
							return true;
						}
						break;
					case FUQ.DL:
						if (device.SQ == YUQ.Online)
						{
							return true;
						}
						break;
				}
				device.TW(this);
				DUQ.eq(device);
				try
				{
					DPB info = device.DB;
					ZOB mode = ((TOB)info).GY;
					// These modes mark the device as in recovery before the loop starts.
					if (mode == ZOB.DL || mode == ZOB.LL || mode == ZOB.Z)
					{
						device.SQ = YUQ.Recovery;
					}
					int attempt = 0;
					bool connected = false;
					// The first attempt always runs; later attempts stop once the device is
					// offline.
					while (base.KB && !connected && (attempt == 0 || device.SQ != YUQ.Offline))
					{
						attempt++;
						base.IW(5);
						device.SQ = YUQ.Connecting;
						LogDeviceInfo(info);
						base.WB(StringTable.Get(9210), IAN.Z);
						Log(StringTable.Get(9227));
						WaitForDevice(20000);
						base.QB(0.05);
						if (base.ZL)
						{
							return false;
						}
						GOB node = device.DB.FY;
						GOB parentNode = device.DB.UY();
						// From the second attempt on, a node that needs a restart or failed to
						// start is restarted, or the user is asked to replug.
						if (node != null && attempt > 1)
						{
							if (node.PW == DeviceNodeStatus.NeedRestart || node.PW == DeviceNodeStatus.FailedStart || (parentNode != null && parentNode.PW == DeviceNodeStatus.NeedRestart))
							{
								connected = base.NB(device.OB(true), 0d);
								if (!connected)
								{
									Log(StringTable.Get(9300));
									device.SQ = YUQ.NeedReplug;
									base.WB(StringTable.Get(9331), IAN.NeedReplug);
									ServiceModeWait replugWait = new ServiceModeWait(device);
									if (!base.NB(replugWait, 0d))
									{
										Log(StringTable.Get(9352));
										return false;
									}
								}
								continue;
							}
						}
						if (info.FY.PW == DeviceNodeStatus.FailedStart)
						{
							device.SQ = YUQ.NeedReplug;
							base.WB(StringTable.Get(9387), IAN.NeedReplug);
							Log(StringTable.Get(9436));
							return false;
						}
						CUQ capabilities = device.LL();
						base.QB(0.1);
						bool debugOnly = (options & SDB.DL) == SDB.DL;
						Log(PLB.I(StringTable.Get(9499), debugOnly.ToString()));
						if (!base.ZL && (capabilities & CUQ.DL) != CUQ.DL)
						{
							DUQ.I(device, ConnectionDataCollectorKeys.Step_USBDebug, 0, StringTable.Get(9528));
							device.SQ = YUQ.NeedDebuggingMode;
							bool debugEnabled = base.NB(device.TL(KUQ.I, options, null, CDB.I), 0d);
							if (!debugEnabled)
							{
								if (base.ZL)
								{
									DUQ.I(device, ConnectionDataCollectorKeys.Step_USBDebug, 1, StringTable.Get(1475));
									break;
								}
								DUQ.I(device, ConnectionDataCollectorKeys.Step_USBDebug, 1, StringTable.Get(1466));
								base.TB(3000);
								// In debug-only mode a failed enable ends the task, after a 3 s
								// pause.
								if (debugOnly)
								{
									return false;
								}
							}
							else
							{
								DUQ.I(device, ConnectionDataCollectorKeys.Step_USBDebug, 0, StringTable.Get(1115));
							}
							if (base.ZL)
							{
								break;
							}
							if (device.SQ != YUQ.Offline)
							{
								device.SQ = YUQ.Connecting;
							}
							base.WB(StringTable.Get(9210), IAN.Z);
							WaitForDevice(120000);
							if (base.ZL)
							{
								break;
							}
							capabilities = device.LL();
						}
						if (!base.ZL && !debugOnly)
						{
							if (device.SQ != YUQ.Offline && (capabilities & CUQ.BL) != CUQ.BL && node != null && node.SW)
							{
								device.SQ = YUQ.NeedDrivers;
								// The driver install runs in the background with half the progress
								// weight, and the connect below runs alongside it.
								StartDriverInstall(capabilities, 0.5);
							}
						}
						if (base.ZL)
						{
							break;
						}
						YMN connectTask = device.ZL(connectMode, windowHandle, options, null, CDB.I);
						connected = base.NB(connectTask, string.Empty, IAN.I, base.EV);
						// If the connect failed but the driver task succeeded, the loop tries
						// again.
						if (!connected && WaitDriverTask())
						{
							continue;
						}
						// The loop ends when capabilities stayed the same, debugging is on and no
						// driver update is pending.
						if (device.SQ != YUQ.NeedUpdateDrivers && device.LL() == capabilities && (capabilities & CUQ.DL) == CUQ.DL)
						{
							break;
						}
					}
					Log(PLB.I(StringTable.Get(9543), ((TOB)info).GY.ToString()));
					Log(NWB.I(StringTable.Get(9588), device.SQ));
					return connected;
				}
				finally
				{
					// A state still left at Connecting is reported as Offline, so listeners never
					// see it in the middle of a connect.
					if (device.SQ == YUQ.Connecting)
					{
						device.SQ = YUQ.Offline;
					}
					VDB stateArgs = new VDB(this, device.SQ, base.ZL);
					if (device.VQ)
					{
						device.JW(stateArgs);
					}
					device.ZW(stateArgs);
					DUQ.ep(device).QL(device.DB);
					DUQ.I(device, device.SQ, base.ZL);
					if (device.SQ == YUQ.Online && ((TOB)device.DB).PH != HOB.DL && ((TOB)device.DB).PH != HOB.Unknown)
					{
						RNB report = new RNB(((TOB)device.DB).NL, ((TOB)device.DB).IY, ((TOB)device.DB).MY);
						((YMN)report).PL();
					}
					if (device.SQ == YUQ.Offline)
					{
						KYQ offlineTask = new KYQ();
						((YMN)offlineTask).PL();
					}
				}
			}

			private void WaitForDevice(int timeout)
			{
				bool ready = device.OB(this, timeout);
			}

			protected void Log(string message)
			{
				DUQ.Z(device, message);
			}

			protected void LogDeviceInfo(DPB info)
			{
				Log(string.Format(StringTable.Get(9629), info.FY.IL));
				Log(string.Format(StringTable.Get(9650), info.FY.BL));
				Log(string.Format(StringTable.Get(9679), info.FY.WW, info.FY.QW, info.FY.BW));
			}
		}
	}
}
