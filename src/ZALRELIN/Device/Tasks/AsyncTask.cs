using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// A unit of work that runs on a worker thread of its own (Start) or inside a parent task
    /// (ExecuteTask). Its work is OnWork, or the handler given to the constructor. The completion
    /// callbacks run once when the work ends, whether it succeeded, failed or was cancelled.
    /// </summary>
    public class AsyncTask : IAsyncTaskExecution, IAsyncTaskEvents
    {
        private readonly object syncRoot = new object();

        private readonly AsyncTaskHandler handler;

        private readonly object workUserState;

        /// <summary>
        /// Completion callbacks, each with its own user state
        /// </summary>
        private readonly List<KeyValuePair<SyncCompletedHandler, object>> completedHandlers =
            new List<KeyValuePair<SyncCompletedHandler, object>>();

        /// <summary>
        /// Sub-tasks being run through ExecuteTask
        /// </summary>
        private readonly List<AsyncTask> children = new List<AsyncTask>();

        private readonly CancellationTokenSource cancelSource = new CancellationTokenSource();

        private readonly ManualResetEventSlim done = new ManualResetEventSlim(false);

        private volatile AsyncTaskState state = AsyncTaskState.Created;

        private bool result;

        /// <summary>
        /// What the work threw, if it threw
        /// </summary>
        private Exception error;

        /// <summary>
        /// Whether the result is settled: by the end of the work, or early by SetDone
        /// </summary>
        private bool finished;

        private int lastPercent;

        /// <summary>
        /// The task that runs this one through ExecuteTask, its progress when it did, and the
        /// share of its progress that this one is given
        /// </summary>
        private AsyncTask parent;

        private int parentBasePercent;

        private double parentWeight;

        public AsyncTask()
        {
        }

        public AsyncTask(SyncCompletedHandler completed, object userState)
        {
            AddCompleteEvent(completed, userState);
        }

        public AsyncTask(AsyncTaskHandler handler, object state)
            : this(handler, state, null, null)
        {
        }

        public AsyncTask(AsyncTaskHandler handler, object state, SyncCompletedHandler completed, object userState)
            : this(completed, userState)
        {
            this.handler = handler;
            workUserState = state;
        }

        public static AsyncTask NewTask(string name, AsyncTaskFunc func, SyncCompletedHandler completed,
            object userState)
        {
            return new AsyncTask((task, state) => func(task), null, completed, userState);
        }

        public static AsyncTask NewTask<T>(string name, AsyncTaskFunc<T> func, T arg, SyncCompletedHandler completed,
            object userState)
        {
            return new AsyncTask((task, state) => func(task, arg), null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2>(string name, AsyncTaskFunc<T1, T2> func, T1 arg1, T2 arg2,
            SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask((task, state) => func(task, arg1, arg2), null, completed, userState);
        }

        public static AsyncTask NewTask<T1, T2, T3>(string name, AsyncTaskFunc<T1, T2, T3> func, T1 arg1, T2 arg2,
            T3 arg3, SyncCompletedHandler completed, object userState)
        {
            return new AsyncTask((task, state) => func(task, arg1, arg2, arg3), null, completed, userState);
        }

        /// <summary>
        /// Step events of this task and of the sub-tasks it runs
        /// </summary>
        public event IAsyncTaskStepEventHandler StepChanged;

        /// <summary>
        /// Progress of this task, 0 to 100
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;

        public AsyncTaskState State
        {
            get { return state; }
        }

        public bool IsCancelled
        {
            get { return cancelSource.IsCancellationRequested; }
        }

        internal SingleAsyncTaskScheduler Scheduler { get; set; }

        internal CancellationToken CancelToken
        {
            get { return cancelSource.Token; }
        }

        /// <summary>
        /// Starts the work on a worker thread and returns at once; false if the task has already
        /// been started.
        /// </summary>
        public bool Start()
        {
            if (!TryBegin())
            {
                return false;
            }
            Thread worker = new Thread(Run);
            worker.IsBackground = true;
            worker.Start();
            return true;
        }

        /// <summary>
        /// Ends the task early with the result: waiters are released, and the work, which should
        /// stop now that CanContinue is false, can no longer change the result.
        /// </summary>
        public void SetDone(bool result)
        {
            lock (syncRoot)
            {
                if (finished)
                {
                    return;
                }
                this.result = result;
                finished = true;
            }
            done.Set();
        }

        /// <summary>
        /// Neither cancelled nor done
        /// </summary>
        protected bool CanContinue
        {
            get { return !IsCancelled && !finished; }
        }

        /// <summary>
        /// The error text the work reports
        /// </summary>
        public string ErrorMessage { get; protected set; }

        /// <summary>
        /// The progress last reported, 0 to 100
        /// </summary>
        protected int LastPercent
        {
            get { return lastPercent; }
        }

        /// <summary>
        /// The share of the progress still to come, 0 to 1
        /// </summary>
        protected double RemainWeight
        {
            get { return Math.Max(0, 100 - lastPercent) / 100.0; }
        }

        /// <summary>
        /// Cancels the sub-tasks being run, but not this task.
        /// </summary>
        protected void CancelChildrenTasks()
        {
            foreach (AsyncTask child in GetChildren())
            {
                child.Cancel();
            }
        }

        public virtual void Cancel()
        {
            cancelSource.Cancel();
            CancelChildrenTasks();
        }

        /// <summary>
        /// Blocks until the task is done and returns its result.
        /// </summary>
        public bool WaitDone()
        {
            return WaitDone(Timeout.Infinite);
        }

        public bool WaitDone(int millisecondsTimeout)
        {
            return done.Wait(millisecondsTimeout) && result;
        }

        public AsyncTaskResult WaitResult(int millisecondsTimeout)
        {
            done.Wait(millisecondsTimeout);
            return new AsyncTaskResult(ErrorCode);
        }

        /// <summary>
        /// The error code the work reports, 0 for none
        /// </summary>
        protected int ErrorCode { get; set; }

        public void AddCompleteEvent(SyncCompletedHandler completed, object userState)
        {
            if (completed != null)
            {
                bool taken;
                lock (syncRoot)
                {
                    // Once completed, OnCompleted has taken or is taking the callbacks: a late one is called here.
                    taken = state == AsyncTaskState.Completed;
                    if (!taken)
                    {
                        completedHandlers.Add(new KeyValuePair<SyncCompletedHandler, object>(completed, userState));
                    }
                }
                if (taken)
                {
                    completed(this, new SyncCompletedEventArgs(this, userState));
                }
            }
        }

        /// <summary>
        /// Removes the callback from every registration; the other callbacks of a registration stay.
        /// </summary>
        public void RemoveCompleteEvent(SyncCompletedHandler completed)
        {
            lock (syncRoot)
            {
                for (int i = completedHandlers.Count - 1; i >= 0; i--)
                {
                    SyncCompletedHandler rest = (SyncCompletedHandler)Delegate.Remove(completedHandlers[i].Key, completed);
                    if (rest == null)
                    {
                        completedHandlers.RemoveAt(i);
                    }
                    else
                    {
                        completedHandlers[i] = new KeyValuePair<SyncCompletedHandler, object>(rest, completedHandlers[i].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the sub-task inside this task and returns its result, false once this task is
        /// cancelled. A step other than None is announced first. The sub-task's progress is given
        /// the weight's share of this task's progress, and its step events pass on to this task's.
        /// What the sub-task's work throws is thrown on here, once the sub-task has completed.
        /// </summary>
        public bool ExecuteTask(IAsyncTask task)
        {
            return ExecuteTask(task, null, TaskStep.None, null, 0);
        }

        public bool ExecuteTask(IAsyncTask task, double weight)
        {
            return ExecuteTask(task, null, TaskStep.None, null, weight);
        }

        public bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, double weight)
        {
            return ExecuteTask(task, stepName, step, null, weight);
        }

        public bool ExecuteTask(IAsyncTask task, string stepName, TaskStep step, string valueName, double weight)
        {
            if (IsCancelled)
            {
                return false;
            }
            if (step != TaskStep.None)
            {
                OnStepChanging(stepName, step, valueName);
            }
            AsyncTask child = task as AsyncTask;
            if (child == null || !child.TryBegin())
            {
                // Started elsewhere: it is waited for.
                return WaitTaskDone(task, Timeout.Infinite) && task.WaitDone(0) && !IsCancelled;
            }
            child.parent = this;
            child.parentBasePercent = lastPercent;
            child.parentWeight = weight;
            lock (syncRoot)
            {
                children.Add(child);
            }
            if (IsCancelled)
            {
                child.Cancel();
            }
            try
            {
                child.Run();
            }
            finally
            {
                lock (syncRoot)
                {
                    children.Remove(child);
                }
            }
            if (child.error != null)
            {
                ExceptionDispatchInfo.Capture(child.error).Throw();
            }
            bool succeed = child.result && !IsCancelled;
            int endPercent = child.parentBasePercent + (int)Math.Round(weight * 100);
            if (succeed && lastPercent != endPercent)
            {
                // The sub-task's whole share is done, whatever progress it reported itself.
                OnProgress(endPercent);
            }
            return succeed;
        }

        /// <summary>
        /// Waits for a task started elsewhere, and gives up on timeout or when this task is
        /// cancelled. True when the task ended in time.
        /// </summary>
        public bool WaitTaskDone(IAsyncTask task, int millisecondsTimeout)
        {
            AsyncTask other = task as AsyncTask;
            if (other == null)
            {
                return task.WaitDone(millisecondsTimeout);
            }
            WaitHandle[] handles = new WaitHandle[] { other.done.WaitHandle, cancelSource.Token.WaitHandle };
            return WaitHandle.WaitAny(handles, millisecondsTimeout) == 0;
        }

        /// <summary>
        /// Waits, and ends early when the task is cancelled.
        /// </summary>
        public void Sleep(int milliseconds)
        {
            cancelSource.Token.WaitHandle.WaitOne(milliseconds);
        }

        /// <summary>
        /// Announces a step of this task; false when a handler asked to cancel.
        /// </summary>
        public bool OnStepChanging(string stepName, TaskStep step)
        {
            return OnStepChanging(stepName, step, null);
        }

        private bool OnStepChanging(string stepName, TaskStep step, string valueName)
        {
            IAsyncTaskStepEventArgs e = new AsyncTaskStepEventArgs(this, stepName, step, valueName,
                TaskCompletedStatus.None);
            OnStepChanged(e);
            return !e.Cancel;
        }

        /// <summary>
        /// Raises the step event here and in every parent task. The task whose handler sets
        /// Cancel is cancelled, and so are the sub-tasks it runs.
        /// </summary>
        protected internal void OnStepChanged(IAsyncTaskStepEventArgs e)
        {
            bool cancelBefore = e.Cancel;
            IAsyncTaskStepEventHandler stepHandler = StepChanged;
            if (stepHandler != null)
            {
                stepHandler(this, e);
            }
            if (e.Cancel && !cancelBefore)
            {
                Cancel();
            }
            if (parent != null)
            {
                parent.OnStepChanged(e);
            }
        }

        /// <summary>
        /// Moves the progress forward by the weight's share, as a step with no sub-task does.
        /// </summary>
        protected void OnStepChanged(double weight)
        {
            OnProgress(lastPercent + (int)Math.Round(weight * 100));
        }

        /// <summary>
        /// Sets the progress and passes it on to the parent task, scaled by the weight given there.
        /// </summary>
        protected void OnProgress(int percent)
        {
            lastPercent = percent;
            ProgressChangedEventHandler progressHandler = ProgressChanged;
            if (progressHandler != null)
            {
                progressHandler(this, new ProgressChangedEventArgs(percent, null));
            }
            if (parent != null && parentWeight > 0)
            {
                parent.OnProgress(parentBasePercent + (int)Math.Round(percent * parentWeight));
            }
        }

        /// <summary>
        /// The work. The base runs the handler given to the constructor, and has nothing to do
        /// without one.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            return handler == null || handler(this, workUserState);
        }

        /// <summary>
        /// Calls the completion callbacks, each with its own user state.
        /// </summary>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            KeyValuePair<SyncCompletedHandler, object>[] callbacks;
            lock (syncRoot)
            {
                callbacks = completedHandlers.ToArray();
            }
            foreach (KeyValuePair<SyncCompletedHandler, object> callback in callbacks)
            {
                callback.Key(this, new SyncCompletedEventArgs(e.Task, callback.Value));
            }
        }

        private bool TryBegin()
        {
            lock (syncRoot)
            {
                if (state != AsyncTaskState.Created)
                {
                    return false;
                }
                state = AsyncTaskState.Running;
                return true;
            }
        }

        private AsyncTask[] GetChildren()
        {
            lock (syncRoot)
            {
                return children.ToArray();
            }
        }

        /// <summary>
        /// Runs the work under the scheduler, if one was given, then completes the task.
        /// </summary>
        private void Run()
        {
            bool succeed = false;
            SingleAsyncTaskScheduler scheduler = Scheduler;
            bool entered = false;
            try
            {
                entered = scheduler == null || scheduler.Enter(this);
                succeed = entered && !IsCancelled && OnWork(workUserState);
            }
            catch (Exception ex)
            {
                error = ex;
                Trace.WriteLine("AsyncTask: " + ex);
            }
            finally
            {
                if (entered && scheduler != null)
                {
                    scheduler.Leave();
                }
                lock (syncRoot)
                {
                    if (!finished)
                    {
                        result = succeed;
                        finished = true;
                    }
                }
                state = AsyncTaskState.Completed;
                try
                {
                    OnCompleted(new SyncCompletedEventArgs(this, null));
                }
                finally
                {
                    done.Set();
                }
            }
        }
    }
}
