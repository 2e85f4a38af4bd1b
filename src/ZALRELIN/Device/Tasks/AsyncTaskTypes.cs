using System;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Step carried by a task's step events. Its values equal ConnectionStep's: callers cast one
    /// to the other.
    /// </summary>
    public enum TaskStep
    {
        None = ConnectionStep.None,
        DetectingWorkingMode = ConnectionStep.Checking,
        SearchDriver = ConnectionStep.SearchDriver,
        Decompress = ConnectionStep.Decompress,
        InstallDriver = ConnectionStep.InstallDriver,
        ReplugDevice = ConnectionStep.NeedReplug,
        DeviceConnectionExec = ConnectionStep.DriverInstallFinished,
        DeviceConnecting = ConnectionStep.WaitReady,
        Completed = ConnectionStep.Completed,
    }

    /// <summary>
    /// Status carried by a step event: None for a step, the outcome for the task's completion.
    /// </summary>
    public enum TaskCompletedStatus
    {
        None = 0,
        Succeeded,
        Failed,
        Cancelled
    }

    /// <summary>
    /// Life cycle of a task.
    /// </summary>
    public enum AsyncTaskState
    {
        Created = 0,
        Running,
        Completed
    }

    /// <summary>
    /// State that a wait for a device's re-arrival expects.
    /// </summary>
    public enum ExpectTaskState
    {
        None = 0
    }

    /// <summary>
    /// Completion callback of a task. It is called once, with the user state given with it.
    /// </summary>
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    /// <summary>
    /// Handler of a task's step events.
    /// </summary>
    public delegate void IAsyncTaskStepEventHandler(object sender, IAsyncTaskStepEventArgs e);

    /// <summary>
    /// Work of a task made with new AsyncTask(handler, state): it gets the task and the state.
    /// </summary>
    public delegate bool AsyncTaskHandler(AsyncTask task, object state);

    public delegate bool AsyncTaskFunc(IAsyncTaskExecution task);

    public delegate bool AsyncTaskFunc<T>(IAsyncTaskExecution task, T arg);

    public delegate bool AsyncTaskFunc<T1, T2>(IAsyncTaskExecution task, T1 arg1, T2 arg2);

    public delegate bool AsyncTaskFunc<T1, T2, T3>(IAsyncTaskExecution task, T1 arg1, T2 arg2, T3 arg3);

    /// <summary>
    /// Arguments of a completion callback: the finished task and the callback's user state.
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        private IAsyncTask task;
        private object userState;

        public SyncCompletedEventArgs(IAsyncTask task, object userState)
        {
            this.task = task;
            this.userState = userState;
        }

        public IAsyncTask Task
        {
            get { return task; }
        }

        public object UserState
        {
            get { return userState; }
        }
    }

    /// <summary>
    /// Arguments of a step event. A handler that sets Cancel asks the task to stop.
    /// </summary>
    public interface IAsyncTaskStepEventArgs
    {
        IAsyncTask Task { get; }

        string Name { get; }

        TaskStep Value { get; }

        string ValueName { get; }

        TaskCompletedStatus Status { get; }

        bool Cancel { get; set; }
    }

    /// <summary>
    /// The step event arguments that AsyncTask raises.
    /// </summary>
    internal class AsyncTaskStepEventArgs : IAsyncTaskStepEventArgs
    {
        public AsyncTaskStepEventArgs(IAsyncTask task, string name, TaskStep value, string valueName,
            TaskCompletedStatus status)
        {
            Task = task;
            Name = name;
            Value = value;
            ValueName = valueName;
            Status = status;
        }

        public IAsyncTask Task { get; private set; }

        public string Name { get; private set; }

        public TaskStep Value { get; private set; }

        public string ValueName { get; private set; }

        public TaskCompletedStatus Status { get; private set; }

        public bool Cancel { get; set; }
    }

    /// <summary>
    /// The outcome of a task: the error code its work set, 0 when it set none.
    /// </summary>
    public class AsyncTaskResult
    {
        public AsyncTaskResult(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    /// <summary>
    /// What a caller may hold of a task it started.
    /// </summary>
    public interface IAsyncTaskControl
    {
    }

    public interface IAsyncTask : IAsyncTaskControl
    {
        AsyncTaskState State { get; }

        bool IsCancelled { get; }

        void Cancel();

        /// <summary>
        /// Blocks until the task is done and returns its result; false on timeout.
        /// </summary>
        bool WaitDone(int millisecondsTimeout);

        /// <summary>
        /// Blocks until the task is done, or the timeout has passed, and returns its error code.
        /// </summary>
        AsyncTaskResult WaitResult(int millisecondsTimeout);
    }

    public interface IAsyncTaskEvents
    {
        event IAsyncTaskStepEventHandler StepChanged;
    }

    /// <summary>
    /// The running task, as its work sees it.
    /// </summary>
    public interface IAsyncTaskExecution : IAsyncTask
    {
        bool ExecuteTask(IAsyncTask task);

        bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, double weight);

        bool OnStepChanging(string stepName, TaskStep step);

        bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout);

        void Sleep(int milliseconds);
    }

    public interface IAsyncTaskScheduler
    {
        bool Add(IAsyncTask task);
    }
}
