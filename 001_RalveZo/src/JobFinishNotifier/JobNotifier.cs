/*
 * Lets one thread block until another thread reports a result or an exception for a job identified
 * by a Guid. WaitOnReturn registers a fresh semaphore under the id in the shared static BlockWaits
 * map and waits on it. NotifyReturn or NotifyException then swaps each registered entry for one
 * carrying the value or exception and releases its semaphore. The woken waiter finds its entry
 * again by semaphore, removes it, and returns the value or rethrows the exception. Every read or
 * change of the map happens under a lock on the map itself, while releasing and waiting happen
 * outside that lock.
 */
using System;
using System.Threading;
using System.Linq;
using System.Collections.Generic;

namespace RalveZo.JobFinishNotifier
{
    public class JobNotifier
    {
        /// <summary>
        /// Maps each job id to its waiters as semaphore, returned value, exception; several threads
        /// can wait on one id and are all woken by a single notification.
        /// </summary>
        public static Dictionary<Guid, List<Tuple<Semaphore, object, Exception>>> BlockWaits { get; } = new Dictionary<Guid, List<Tuple<Semaphore, object, Exception>>>();

        public static void NotifyReturn(Guid id)
        {
            NotifyReturn(id, null);
        }

        public static void NotifyReturn(Guid id, object retVal)
        {
            List<Tuple<Semaphore, object, Exception>> waiters;
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out waiters))
                {
                    // Tuple items are read-only, so new tuples are built; the semaphore is kept so
                    // each waiter can still find its own entry.
                    waiters = waiters.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, retVal, null)).ToList();
                    BlockWaits[id] = waiters;
                }
                else
                {
                    return; //return if no other thread to notify
                }
            }
            // Releases happen after the lock is left, so a woken waiter can take the lock at once
            // to collect its result.
            foreach (var s in waiters)
            {
                s.Item1.Release();
            }
        }

        public static void NotifyException(Guid id, Exception excep)
        {
            List<Tuple<Semaphore, object, Exception>> waiters;
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out waiters))
                {
                    waiters = waiters.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, null, excep)).ToList();
                    BlockWaits[id] = waiters;
                }
                else
                {
                    return; //return if no other thread to notify
                }
            }
            foreach (var s in waiters)
            {
                s.Item1.Release();
            }
        }

        public static T WaitOnReturn<T>(Guid id)
        {
            // The cast throws when the result is not a T; a null result casts only to a reference
            // or nullable type.
            return (T)WaitOnReturn(id);
        }

        public static object WaitOnReturn(Guid id)
        {
            // Initial count 0 and maximum 1, so WaitOne blocks until a notifier releases it.
            Tuple<Semaphore, object, Exception> retVal = new Tuple<Semaphore, object, Exception>(new Semaphore(0, 1), null, null);
            //add ourselvs to the blocking queue
            List<Tuple<Semaphore, object, Exception>> semList;
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out semList))
                {
                    //We were not the first to block on this
                    semList.Add(retVal);
                    BlockWaits[id] = semList;
                }
                else
                {
                    semList = new List<Tuple<Semaphore, object, Exception>>() { retVal };
                    BlockWaits.Add(id, semList);
                }
            }

            //Wait for release
            retVal.Item1.WaitOne();

            lock (BlockWaits)
            {
                // The notifier replaced the tuple, so the result is found again by semaphore
                // identity. Each waiter removes only its own entry; the last one removes the id.
                retVal = BlockWaits[id].Single(x => x.Item1 == retVal.Item1);
                BlockWaits[id].Remove(retVal);
                if (BlockWaits[id].Count == 0)
                    BlockWaits.Remove(id);
            }
            // Disposed only after its entry is gone from the map.
            retVal.Item1.Dispose();

            if (retVal.Item3 != null)
            {
                // Throwing the stored exception object this way resets its stack trace to this
                // point.
                throw retVal.Item3;
            }

            //Return value
            return retVal.Item2;

        }
    }
}
