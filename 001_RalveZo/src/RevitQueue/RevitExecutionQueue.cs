/*
 * Runs work on Revit's API thread by queuing jobs as iterators of ThreadRouter values and raising
 * one ExternalEvent whose Execute handler drains the queue. The value a job last yielded decides
 * where its code up to the next yield runs: Main runs it inside Execute, Secondary runs it on a
 * thread-pool thread and then requeues the job, and MainRelease runs it inside Execute and then
 * ends that pass. Plain actions are wrapped as iterators that first yield their thread choice and
 * then run. The EnqueueWait overloads block the caller through JobNotifier until the queued work
 * reports completion or an exception, but run the work inline when already on Revit's thread.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Reflection;
using System.Linq;
using RalveZo.JobFinishNotifier;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;

namespace RalveZo.RevitQueue
{
    public enum ThreadRouter
    {
        Main,
        Secondary,
        MainRelease
    }

    public class RevitExecutionQueue : IExternalEventHandler
    {
        /// <summary>
        /// Jobs mid-iteration; Execute takes one, advances it one step and puts it back at the end
        /// while it has more steps.
        /// </summary>
        private static ConcurrentQueue<IEnumerator<ThreadRouter>> ExecutionQueue { get; } = new ConcurrentQueue<IEnumerator<ThreadRouter>>();

        public static RevitExecutionQueue Instance { get; } = new RevitExecutionQueue();

        /// <summary>
        /// Raised to ask Revit to call Execute on its API thread.
        /// </summary>
        public static ExternalEvent ExternalEvent { get; private set; }

        /// <summary>
        /// Runs when the class is first used, so RevitThreadId records whichever thread touches it
        /// first.
        /// </summary>
        private RevitExecutionQueue()
        {
            ExternalEvent = ExternalEvent.Create(this);
            RevitThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        private static IEnumerable<ThreadRouter> ProcessAndRelease(Guid id, IEnumerable<ThreadRouter> threadRouters)
        {
            IEnumerator<ThreadRouter> enumerator = threadRouters.GetEnumerator();
            bool cont = false;
            do
            {
                // MoveNext sits alone in the try because C# allows no yield return inside a try
                // block that has a catch clause.
                try
                {
                    cont = enumerator.MoveNext();
                }
                catch (Exception ex)
                {
                    // An exception from the inner job ends this wrapper and is handed to the
                    // waiter instead of reaching Execute.
                    JobNotifier.NotifyException(id, ex);
                    yield break;
                }
                // Also yields once after MoveNext returns false, so one more step runs, on the
                // thread named by the inner job's last value, and that step sends NotifyReturn.
                yield return enumerator.Current;
            } while (cont);
            JobNotifier.NotifyReturn(id);
        }

        public static void EnqueueWait(IEnumerable<Action> jobs, ThreadRouter onThread = ThreadRouter.Main)
        {
            Guid id = Guid.NewGuid();

            Action[] jobArray = jobs.ToArray();
            // On Revit's thread, waiting would block the very thread Execute needs, so the jobs
            // run inline; with no jobs nothing would ever notify the wait.
            if (RevitThreadId == Thread.CurrentThread.ManagedThreadId || jobArray.Length == 0)
            {
                // Run in order on the calling thread; a job that throws stops the rest and its
                // exception reaches the caller directly.
                foreach (var job in jobArray) job();
                return;
            }
            // One flag per job, set under a lock on this array as each queued job finishes.
            bool[] done = new bool[jobArray.Length];
            // Shared by all the jobs; if several throw, only the one written last reaches the
            // waiter.
            Exception error = null;

            for (int i = 0; i < jobArray.Length; i++ )
            {
                done[i] = false;
            }

            for (int i = 0; i < jobArray.Length; i++)
            { 
                // A for loop shares one variable across iterations, so each lambda needs its own
                // copy of the index.
                int index = i; //Remove if you want to break things
                Enqueue(() =>
                {
                    try
                    {
                        jobArray[index]();
                    }
                    catch (Exception ex)
                    {
                        // Handed to the waiter, so the other queued jobs still run.
                        error = ex;
                    }
                    finally
                    {
                        lock(done)
                        {
                            done[index] = true;
                            // Whichever job finishes last, in any order, is the one that wakes the
                            // waiter, handing it the exception of a job that threw.
                            if (!done.Where(d => !d).Any())
                            {
                                if (error != null) JobNotifier.NotifyException(id, error);
                                else JobNotifier.NotifyReturn(id);
                            }
                        }
                    }
                }, onThread);
            }

            // Blocks until the last job's finally block sends the notification; a stored exception
            // is rethrown here.
            JobNotifier.WaitOnReturn(id);
        }

        /// <summary>
        /// Reads ret only after the wait; if job throws, the exception comes out of the wait and no
        /// value is returned.
        /// </summary>
        public static T EnqueueWait<T>(Func<T> job)
        {
            T ret = default(T);
            EnqueueWait(() => { ret = job(); });
            return ret;
        }

        public static void EnqueueWait(Action job)
        {
            if (RevitThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                job();
                return;
            }
                 
            Guid id = Guid.NewGuid();
            // The notification is sent from inside the queued step, so the wait ends only after
            // job has run on Revit's thread.
            Enqueue(() =>
            {
                try
                {
                    job();
                    JobNotifier.NotifyReturn(id);
                }
                catch (Exception ex)
                {
                    JobNotifier.NotifyException(id, ex);
                }
            }, ThreadRouter.Main);

            JobNotifier.WaitOnReturn(id);
        }

        /// <summary>
        /// The caller supplies id, so another pending wait on the same id would be woken by either
        /// job's notification.
        /// </summary>
        public static void EnqueueWait(Guid id, MethodInfo job, object invokeObject, params object[] invokeParams)
        {
            // The return type picks the handling: an iterator is queued step by step, a returned
            // Action is run, and any other result goes to the waiter. On Revit's thread the wait
            // would block the thread Execute runs on, so the job runs inline.
            if (RevitThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                var result = job.Invoke(invokeObject, invokeParams);
                if (result is IEnumerable<ThreadRouter> steps) foreach (var _ in steps) { }
                else if (job.ReturnType == typeof(Action)) ((Action)result)();
                return;
            }
            if (job.ReturnType == typeof(IEnumerable<ThreadRouter>))
            {
                // Invoking an iterator method only creates the iterator; its body runs step by
                // step in Execute, wrapped so that finishing or throwing notifies id.
                Enqueue(ProcessAndRelease(id, (IEnumerable<ThreadRouter>)job.Invoke(invokeObject, invokeParams)));
            }
            else if (job.ReturnType == typeof(Action))
            {
                Enqueue(() =>
                {
                    try
                    {
                        ((Action)job.Invoke(invokeObject, invokeParams))();
                        JobNotifier.NotifyReturn(id);
                    }
                    catch (Exception ex)
                    {
                        JobNotifier.NotifyException(id, ex);
                    }
                },
                    ThreadRouter.Main);
            }
            else
            {
                Enqueue(() =>
                {
                    try
                    {
                        object ret = job.Invoke(invokeObject, invokeParams);
                        JobNotifier.NotifyReturn(id, ret);
                    }
                    catch (Exception ex)
                    {
                        JobNotifier.NotifyException(id, ex);
                    }
                },
                ThreadRouter.Main);
            }
            JobNotifier.WaitOnReturn(id);
        }

        /// <summary>
        /// Queues without waiting: no id is made, and nothing reports when the work finishes or
        /// fails.
        /// </summary>
        public static void Enqueue(MethodInfo job, object invokeObject, params object[] invokeParams)
        {

            if (job.ReturnType == typeof(IEnumerable<ThreadRouter>))
            {
                Enqueue((IEnumerable<ThreadRouter>)job.Invoke(invokeObject, invokeParams));
            }
            else if (job.ReturnType == typeof(Action))
            {
                // The method itself runs now, on the calling thread; only the Action it returns is
                // queued.
                Enqueue((Action)job.Invoke(invokeObject, invokeParams), ThreadRouter.Main);
            }
            else
            {
                Enqueue(() => job.Invoke(invokeObject, invokeParams),
                        ThreadRouter.Main);
            }
        }

        public static void Enqueue(Action job, ThreadRouter onThread = ThreadRouter.Main)
        {
            Enqueue(ActionWrapper(job, onThread));
        }

        /// <summary>
        /// The first step only yields onThread, so job runs on the next step, on the thread that
        /// value picks.
        /// </summary>
        private static IEnumerable<ThreadRouter> ActionWrapper(Action job, ThreadRouter onThread = ThreadRouter.Main)
        {
            yield return onThread;
            job();
        }

        public static void Enqueue(IEnumerable<ThreadRouter> job)
        {
            Enqueue(job.GetEnumerator());
        }

        /// <summary>
        /// Raises the event after every enqueue; one Execute pass may then handle several queued
        /// jobs.
        /// </summary>
        public static void Enqueue(IEnumerator<ThreadRouter> job)
        {
            ExecutionQueue.Enqueue(job);
            Process();
        }

        public static void Process()
        {
            ExternalEvent.Raise();
        }

        /// <summary>
        /// Set when the queue is made, on Revit's thread, and again by each Execute, so EnqueueWait
        /// can tell when it is already on Revit's thread.
        /// </summary>
        static int RevitThreadId { get; set; }

        public void Execute(UIApplication app)
        {
            RevitThreadId = Thread.CurrentThread.ManagedThreadId;

            // Loops until the queue is empty, except that a MainRelease step ends the pass early.
            while (true)
            {
                IEnumerator<ThreadRouter> jobState;
                if (ExecutionQueue.TryDequeue(out jobState))
                {
                    // A job not yet started is read here before its first MoveNext; its value
                    // picks where the code up to its first yield runs.
                    switch (jobState.Current)
                    {
                        case ThreadRouter.Main:
                            // A job that still has steps goes to the back of the queue, so jobs
                            // advance in turn, one step each.
                            if (jobState.MoveNext())
                            {
                                ExecutionQueue.Enqueue(jobState);
                            }
                            break;
                        case ThreadRouter.Secondary:
                            // This pass may already be over when the pool step yields again, so
                            // the requeued job raises the event itself.
                            ThreadPool.QueueUserWorkItem(_ =>
                            {
                                if (jobState.MoveNext())
                                {
                                    ExecutionQueue.Enqueue(jobState);
                                    Process();
                                }
                            });
                            break;
                        // Runs one step on Revit's thread; if the job goes on, a pool thread
                        // raises the event so the queue resumes in a later pass, but if it
                        // finished, nothing re-raises and other queued jobs wait for the next
                        // Raise.
                        case ThreadRouter.MainRelease:
                            if (jobState.MoveNext())
                            {
                                ExecutionQueue.Enqueue(jobState);
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    Process();
                                });
                            }
                            return; //important to not process a second only action after a release
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// The name Revit asks for through IExternalEventHandler.
        /// </summary>
        public string GetName()
        {
            return "RevitExecutionQueue";
        }
    }
}
