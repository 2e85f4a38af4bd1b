/*
 * Event data raised as a connection moves through its steps. The constructor sets every value once
 * and the getters only read them back. The Cancel flag inherited from CancelEventArgs is the one
 * thing handlers can change.
 */
using System.ComponentModel;
using ZALRELIN.Device;
using ZALRELIN.Device.Connection;

namespace DeviceConnection
{
	/// <summary>
	/// Cancelable trace event for a connection step, carrying its name and value name.
	/// </summary>
	public class ConnectionStepChangedEventArgs : CancelEventArgs
	{
		private IAsyncTask task;

		private string name;

		private ConnectionStep step;

		private string valueName;

		public ConnectionStepChangedEventArgs(IAsyncTask task, string name, ConnectionStep step, string valueName)
		{
			this.task = task;
			this.name = name;
			this.step = step;
			this.valueName = valueName;
		}

		/// <summary>
		/// The task whose step changed, exactly as passed to the constructor, which does not check
		/// it for null.
		/// </summary>
		public IAsyncTask Task
		{
			get
			{
				return task;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
		}

		public ConnectionStep Step
		{
			get
			{
				return step;
			}
		}

		public string ValueName
		{
			get
			{
				return valueName;
			}
		}
	}
}
