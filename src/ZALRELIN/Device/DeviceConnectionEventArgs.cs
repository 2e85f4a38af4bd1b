/*
 * Holds the event argument types that connection events pass to their handlers. Each type takes
 * its values in the constructor and exposes them read-only, with one exception:
 * DeviceConnectionEventArgs.Status can be set. The shutdown and step-changed types derive from
 * CancelEventArgs, so a handler can set Cancel and the code that raised the event can read it
 * afterward.
 */
using System;
using System.ComponentModel;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Deriving from CancelEventArgs lets a handler set Cancel to ask that the shutdown or reboot
    /// of the given kind not go ahead.
    /// </summary>
    public class DeviceShutdowningEventArgs : CancelEventArgs
    {
        DeviceShutdownKind kind;

        public DeviceShutdowningEventArgs(DeviceShutdownKind kind)
        {
            this.kind = kind;
        }

        public DeviceShutdownKind Kind
        {
            get { return this.kind; }
        }
    }

    /// <summary>
    /// Represations DeviceConnecting EventArgs
    /// </summary>
    public class DeviceConnectionEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the task running the connection, its current status and the target status it is
        /// moving toward.
        /// </summary>
        private IAsyncTaskExecution task;
        private DeviceConnectionStatus status;
        private DeviceConnectionToStatus toStatus;

        public DeviceConnectionEventArgs(
            IAsyncTaskExecution task,
            DeviceConnectionStatus status,
            DeviceConnectionToStatus toStatus)
        {
            this.task = task;
            this.status = status;
            this.toStatus = toStatus;
        }

        public IAsyncTaskExecution Task
        {
            get { return this.task; }
        }

        public DeviceConnectionToStatus ToStatus
        {
            get { return this.toStatus; }
        }

        /// <summary>
        /// Status is the only settable member here, so a handler can overwrite it on the same args
        /// object that the raiser still holds.
        /// </summary>
        public DeviceConnectionStatus Status
        {
            get { return this.status; }
            set { this.status = value; }
        }
    }
    
    public class DeviceConnectingEventArgs : EventArgs
    {
        private IAsyncTaskExecution task;
        private DeviceConnectionStatus status;
        /// <summary>
        /// Unlike the CancelEventArgs types, this flag is fixed at construction, so handlers can
        /// read whether the attempt was cancelled but cannot change it.
        /// </summary>
        private bool isCancelled;

        public DeviceConnectingEventArgs(
            IAsyncTaskExecution task,
            DeviceConnectionStatus status,
            bool isCancelled)
        {
            this.task = task;
            this.status = status;
            this.isCancelled = isCancelled;
        }

        public IAsyncTaskExecution Task
        {
            get { return this.task; }
        }

        public DeviceConnectionStatus Status
        {
            get { return this.status; }
        }

        public bool Cancelled
        {
            get { return this.isCancelled; }
        }
    }

    public class ConnectionStepChangedEventArgs : CancelEventArgs
    {
        IAsyncTask task;
        string name;
        ConnectionStep step;
        string valueName;

        public ConnectionStepChangedEventArgs(
            IAsyncTask task,
            String name,
            ConnectionStep step,
            string valueName)
        {
            this.task = task;
            this.name = name;
            this.step = step;
            this.valueName = valueName;
        }

        /// <summary>
        /// Two instances are equal when they hold the very same task object and equal name, step
        /// and value name; strings are compared by value, and the inherited Cancel flag is ignored.
        /// For any other type of obj it falls back to reference equality through the base
        /// implementation.
        /// </summary>
        public override bool Equals(Object obj)
        {
            var right = obj as ConnectionStepChangedEventArgs;
            if (right != null)
            {
                return object.ReferenceEquals(task, right.task)
                    && name == right.name
                    && step == right.step
                    && valueName == right.valueName;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            // Combines the same four fields that Equals compares; because equal instances share
            // one task reference, they also produce the same hash.
            return HashCode.Combine(task, name, step, valueName);
        }

        public IAsyncTask Task { get { return this.task; } }

        public String Name { get { return this.name; } }

        public ConnectionStep Step { get { return this.step; } }

        public String ValueName { get { return this.valueName; } }
    }
}
