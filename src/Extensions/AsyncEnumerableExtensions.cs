/*
 * Eager, hand-rolled versions of common LINQ-style operations over both IEnumerable and
 * IEnumerable<T>: finding the first match, testing for any match, finding an index, and looping
 * over items, plus sequential and bounded-parallel async loops. Each method drives the enumerator
 * itself with MoveNext and Current inside a using block, so the enumerator is disposed even on an
 * early return or an exception. Most methods return default, false or -1, or do nothing, on a null
 * source or delegate instead of throwing. The loops that take a CancellationToken check it after
 * each MoveNext and simply stop starting new items, without throwing OperationCanceledException
 * themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace libmpv.Extensions
{
    public static class AsyncEnumerableExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T OfTypeFirstOrDefault<T>(this IEnumerable source, Func<T, bool> predicate)
        {
            if (source is null) return default;
            var e = source.GetEnumerator();
            // A non-generic enumerator may not implement IDisposable; the as-cast then gives null,
            // and using on a null reference skips Dispose, so both kinds of enumerator work here.
            using (e as IDisposable)
            {
                while (e.MoveNext())
                {
                    var lstItem = e.Current;

                    // The type pattern filters and casts in one step: a null element or one of
                    // another type fails the test and is skipped without calling predicate, so
                    // with items 1, "a", 2 and T as int the predicate sees only 1 and 2.
                    if (lstItem is T retVal && predicate(retVal))
                        return retVal;
                }
            }

            // For a value type T this is 0 or its equivalent, so a found zero and no match give
            // the same result.
            return default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T FirstOrDefaultEnumerable<T>(this IEnumerable<T> source)
        {
            if (source is null)
                return default(T);
            // Only the first element is pulled; the rest of the sequence is never enumerated.
            using (IEnumerator<T> e = source.GetEnumerator())
                if (e.MoveNext()) return e.Current;
            return default(T);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T FirstOrDefaultEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source is null || predicate is null)
                return default(T);
            using (var en = source.GetEnumerator())
            {
                // The first MoveNext primes the loop, and each later one runs only after a
                // non-matching item, so enumeration stops at the first match.
                var next = en.MoveNext();

                while (next)
                {
                    var value = en.Current;
                    if (predicate(value))
                        return value;

                    next = en.MoveNext();
                }
            }
            return default(T);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T FirstOrDefaultEnumerable<T>(this IEnumerable source, Func<T, bool> predicate)
        {
            if (source is null || predicate is null)
                return default;

            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                var next = en.MoveNext();

                while (next)
                {
                    // Unlike OfTypeFirstOrDefault this is a direct cast: an element of another
                    // type throws InvalidCastException, and a null element throws
                    // NullReferenceException when T is a value type.
                    var value = (T) en.Current;
                    if (predicate(value))
                        return value;

                    next = en.MoveNext();
                }
            }

            return default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool AnyEnumerable<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            if (source is null || predicate is null)
                return false;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext();

                while (next)
                {
                    if (predicate(en.Current))
                        return true;

                    next = en.MoveNext();
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int IndexOfEnumerable<T>(this IEnumerable source, Func<T, bool> predicate)
        {
            if (source is null || predicate is null)
                return -1;
            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                // index always equals the position of Current, because it is bumped right after
                // each MoveNext; a match on the third item returns 2, and no match returns -1.
                int index = 0;
                var next = en.MoveNext();
                while (next)
                {
                    if (predicate((T) en.Current))
                        return index;

                    next = en.MoveNext();
                    index += 1;
                }
            }

            return -1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachEnumerable<T>(this IEnumerable source, Action<T> action,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                // MoveNext runs before the token is read, so after cancellation one more element
                // is still pulled from the enumerator but not passed to action; an action already
                // running is allowed to finish.
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    var value = (T) en.Current;
                    action(value);

                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachEnumerable<T>(this IEnumerable source, Action<T, int> action, int start = 0,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;
                // Post-increment hands action the current index before advancing it: with start =
                // 1 and three items, action sees 1, 2 and 3.
                var index = start;
                while (next)
                {
                    var value = (T) en.Current;
                    action(value, index++);

                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachEnumerable(this IEnumerable source, Action<object> action,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    var value = en.Current;
                    action(value);
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachStoppable<T>(this IEnumerable<T> source, Action<T> action, Func<bool> breakOn,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    action(en.Current);
                    // breakOn is tested only after an action has run and another item exists, so
                    // the first item always runs unless cancelled, and a true result stops before
                    // the next action.
                    next = en.MoveNext() && !breakOn() && !token.IsCancellationRequested;
                }
            }
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T> action,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    var value = en.Current;
                    action(value);
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ForEachEnumerable<T>(this IEnumerable<T> source, Action<T, int> action, int start = 0,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;
                var index = start;
                while (next)
                {
                    var value = en.Current;
                    action(value, index++);
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        /// <summary>
        /// Runs an async action for each item in turn, awaiting each one before the next
        /// Configured Task, no sync context
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task ForEachAsync<T>(this IEnumerable source, Func<T, int, Task> action, int start = 0,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            var en = source.GetEnumerator();
            using (en as IDisposable)
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;
                var index = start;
                while (next)
                {
                    // Each action is awaited before the next MoveNext, so at most one action is in
                    // flight; after the await, later MoveNext and action calls may run on a
                    // thread-pool thread rather than the caller's, and an exception from action
                    // ends the loop.
                    await action((T) en.Current, index++).ConfigureAwait(false);
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static async Task ForEachAsync<T>(this IEnumerable<T> source, Func<T, Task> action,
            CancellationToken token = default)
        {
            if (source is null || action is null)
                return;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    await action(en.Current).ConfigureAwait(false);
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }
        }

        public static async Task ParallelForEachAsync<T>(this IEnumerable<T> source, Func<T, CancellationToken, Task> function, int maxConcurrent, CancellationToken token = default)
        {
            if (source is null || function is null)
                return;
            // Holds the tasks started and not yet collected; its count is what limits how many run
            // at once.
            List<Task> taskList = new List<Task>(maxConcurrent);
            // A local function used as the predicate for FindAll, so it needs no lambda.
            bool IsCompleted(Task x) => x.IsCompleted;
            using (var en = source.GetEnumerator())
            {
                var next = en.MoveNext() && !token.IsCancellationRequested;

                while (next)
                {
                    // With maxConcurrent at zero or below this is always true, and awaiting
                    // WhenAny on an empty list throws ArgumentException to the caller.
                    if (taskList.Count >= maxConcurrent)
                    {
                        // Waits until at least one task finishes, then removes every completed
                        // task, so more than one slot can free up at once; a failed or cancelled
                        // one throws here and no further item is started.
                        await Task.WhenAny(taskList).ConfigureAwait(false);
                        // For example, with maxConcurrent 3 and A, B, C running, if A and C are
                        // done when WhenAny returns, both are removed; the next item is added and
                        // the following iteration sees 2 of 3, so it starts another item without
                        // waiting.
                        var finished = taskList.FindAll(IsCompleted);
                        taskList.RemoveAll(finished.Contains);
                        // These tasks are all complete, so this does not wait; it only observes
                        // their outcome.
                        await Task.WhenAll(finished).ConfigureAwait(false);
                    }
                    var current = en.Current;
                    // function is called on the current thread, so its synchronous part runs
                    // before the next MoveNext, and the same token is passed on for the work to
                    // observe.
                    taskList.Add(function.Invoke(current, token));
                    next = en.MoveNext() && !token.IsCancellationRequested;
                }
            }

            // The final drain waits for every remaining task, even when some of them fail, before
            // rethrowing.
            if (taskList.Count > 0)
                await Task.WhenAll(taskList).ConfigureAwait(false);
            taskList.Clear();
        }
    } 
}
