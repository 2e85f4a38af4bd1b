/*
 * Checks three behaviours of AsyncTask on real threads. Cancel cuts short a running task's sleep
 * and its waits. Nested ExecuteTask calls scale progress by their weights and pass steps up to the
 * root. SingleAsyncTaskScheduler holds a started task until the one added before it ends. Every
 * wait is bounded by Timeout, so a failure ends in an assertion rather than a hang.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Xunit;
using ZALRELIN.Device;

namespace DeviceConnection.Tests
{
    public class AsyncTaskTests
    {
        private const int Timeout = 10000;

        [Fact]
        public void Cancel_EndsSleepAndWaitTaskDoneEarly()
        {
            // This task is never started, so waiting on it can end only through cancel or the
            // timeout.
            AsyncTask never = new AsyncTask((t, s) => false, null);
            Stopwatch watch = Stopwatch.StartNew();
            AsyncTask task = new AsyncTask((t, s) =>
            {
                t.Sleep(Timeout);
                return t.WaitTaskDone(never, Timeout);
            }, null);

            task.Start();
            Thread.Sleep(50);
            task.Cancel();

            Assert.False(task.WaitDone(Timeout));
            Assert.True(task.IsCancelled);
            // Without cancel the sleep alone would take the full Timeout, so this passes only if
            // both the sleep and the wait end early.
            Assert.True(watch.ElapsedMilliseconds < Timeout);
        }

        [Fact]
        public void ExecuteTask_ScalesNestedProgressAndPassesStepsUp()
        {
            List<int> progress = new List<int>();
            List<TaskStep> steps = new List<TaskStep>();
            AsyncTask root = new AsyncTask((t, s) =>
            {
                AsyncTask middle = new AsyncTask((m, ms) =>
                {
                    m.ExecuteTask(new AsyncTask((c, cs) => c.OnStepChanging("wait", TaskStep.DeviceConnecting), null),
                        String.Empty, TaskStep.None, 0.5);
                    return true;
                }, null);
                return t.ExecuteTask(middle, String.Empty, TaskStep.None, 0.4)
                    && t.ExecuteTask(new AsyncTask((c, cs) => true, null), 0.6);
            }, null);
            root.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            root.StepChanged += (s, e) => steps.Add(e.Value);

            root.Start();

            Assert.True(root.WaitDone(Timeout));
            // Traced: the innermost task at weight 0.5, inside middle at weight 0.4, gives 0.5 ×
            // 0.4 = 20%. Middle ending gives 40, and the last child at weight 0.6 brings it to 40
            // + 60 = 100.
            Assert.Equal(new[] { 20, 40, 100 }, progress);
            Assert.Equal(new[] { TaskStep.DeviceConnecting }, steps);
        }

        [Fact]
        public void SingleScheduler_RunsAddedTasksOneAtATime()
        {
            SingleAsyncTaskScheduler scheduler = new SingleAsyncTaskScheduler();
            ManualResetEventSlim release = new ManualResetEventSlim();
            ManualResetEventSlim firstRunning = new ManualResetEventSlim();
            bool secondRanWhileFirstHeld = false;
            AsyncTask first = new AsyncTask((t, s) => { firstRunning.Set(); return release.Wait(Timeout); }, null);
            AsyncTask second = new AsyncTask((t, s) => { secondRanWhileFirstHeld = !release.IsSet; return true; }, null);
            Assert.True(scheduler.Add(first));
            Assert.True(scheduler.Add(second));

            first.Start();
            Assert.True(firstRunning.Wait(Timeout));
            second.Start();
            // Gives second time to run if the scheduler let it start before first ends; second
            // records whether release was still unset when it ran.
            Thread.Sleep(100);
            release.Set();

            Assert.True(second.WaitDone(Timeout));
            Assert.False(secondRanWhileFirstHeld);
        }
    }
}
