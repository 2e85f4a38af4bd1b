using System.Threading;

namespace ZALRELIN.Device
{
    /// <summary>
    /// Runs the tasks added to it one at a time: a task that starts while another one runs waits
    /// for it, or for its own cancellation.
    /// </summary>
    public class SingleAsyncTaskScheduler : IAsyncTaskScheduler
    {
        private readonly SemaphoreSlim running = new SemaphoreSlim(1, 1);

        public bool Add(IAsyncTask task)
        {
            AsyncTask asyncTask = task as AsyncTask;
            if (asyncTask == null || asyncTask.State != AsyncTaskState.Created)
            {
                return false;
            }
            asyncTask.Scheduler = this;
            return true;
        }

        /// <summary>
        /// Waits until no other task of this scheduler runs; false when the task is cancelled first.
        /// </summary>
        internal bool Enter(AsyncTask task)
        {
            try
            {
                running.Wait(task.CancelToken);
                return true;
            }
            catch (System.OperationCanceledException)
            {
                return false;
            }
        }

        internal void Leave()
        {
            running.Release();
        }
    }
}
