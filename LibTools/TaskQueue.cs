/*
 * Runs queued work one item at a time in submission order on the thread pool. Under a lock, Run
 * chains each new item as a continuation of the previously queued task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace LibTools
{
    /// <summary>
    /// 任务队列：放入的工作按放入的顺序逐个执行（在线程池上）
    /// </summary>
    public class TaskQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.FromResult(0);
        /// <summary>
        /// Token source of the newest item; AutoCancelPreviousTask cancels it when the next item
        /// arrives.
        /// </summary>
        private CancellationTokenSource _lastCancel;

        /// <summary>
        /// 放入新工作时取消前一个尚未开始的工作（其任务为已取消状态）
        /// </summary>
        public bool AutoCancelPreviousTask { get; set; }

        /// <summary>
        /// 逐个执行；为 false 时每个工作放入后立即在线程池上执行，不排队
        /// </summary>
        public bool UseSingleThread { get; set; } = true;

        /// <summary>
        /// 放入有返回值的工作
        /// </summary>
        public Task<T> Run<T>(Func<T> func)
        {
            if (!UseSingleThread)
            {
                return Task.Run(func);
            }
            lock (_lock)
            {
                if (AutoCancelPreviousTask && _lastCancel != null)
                {
                    _lastCancel.Cancel();
                }
                _lastCancel = new CancellationTokenSource();
                //LazyCancellation：被取消的工作也等前一个结束，保证顺序
                Task<T> task = _last.ContinueWith(t => func(), _lastCancel.Token, TaskContinuationOptions.LazyCancellation, TaskScheduler.Default);
                _last = task;
                return task;
            }
        }

        /// <summary>
        /// 放入无返回值的工作
        /// </summary>
        public Task Run(Action action)
        {
            return Run<object>(() => { action(); return null; });
        }
    }
}
