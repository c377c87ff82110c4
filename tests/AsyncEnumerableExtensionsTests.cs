/*
 * Exercises the enumerable helpers. It covers predicate lookups with their defaults on a miss or
 * null input, indexed and cancellable loops, and strictly sequential awaiting. It also checks
 * bounded parallel runs that must both reach and respect their limit and surface a failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using libmpv.Extensions;
using Xunit;

namespace Tests
{
    public class AsyncEnumerableExtensionsTests
    {
        private static readonly int[] Numbers = { 3, 8, 5, 10 };

        [Fact]
        public void FirstAnyAndIndexWithPredicate()
        {
            Assert.Equal(8, Numbers.FirstOrDefaultEnumerable(x => x > 5));
            // No match gives default(int), which is 0.
            Assert.Equal(0, Numbers.FirstOrDefaultEnumerable(x => x > 50));
            Assert.True(Numbers.AnyEnumerable(x => x == 5));
            // A null source answers false.
            Assert.False(((int[])null).AnyEnumerable(x => true));
            // The index counts from 0, so 5 sits at 2.
            Assert.Equal(2, Numbers.IndexOfEnumerable<int>(x => x == 5));
            Assert.Equal(-1, Numbers.IndexOfEnumerable<int>(x => x == 4));

            var mixed = new ArrayList { 1, "a", "bb" };
            // Non-string items are skipped, so the int 1 causes no error.
            Assert.Equal("bb", mixed.OfTypeFirstOrDefault<string>(s => s.Length == 2));
            // Without filtering, each item is cast to string, and the int 1 throws.
            Assert.Throws<InvalidCastException>(() => mixed.FirstOrDefaultEnumerable<string>(s => s.Length == 2));
        }

        [Fact]
        public void ForEachCountsFromStartAndStopsOnCancel()
        {
            var seen = new List<string>();
            // The last argument sets where the index starts, so the first item gets 1.
            Numbers.ForEachEnumerable((x, i) => seen.Add(i + ":" + x), 1);
            Assert.Equal(new[] { "1:3", "2:8", "3:5", "4:10" }, seen);

            var cts = new CancellationTokenSource();
            var visited = new List<int>();
            ((IEnumerable)Numbers).ForEachEnumerable<int>(x =>
            {
                visited.Add(x);
                // Cancelling while on 8 stops the loop before 5 is reached.
                if (x == 8) cts.Cancel();
            }, cts.Token);
            Assert.Equal(new[] { 3, 8 }, visited);
        }

        [Fact]
        public void ForEachStoppableEndsAfterBreakOn()
        {
            var visited = new List<int>();
            // The stop test returns true once three items are in, so 10 is never visited.
            Numbers.ForEachStoppable(x => visited.Add(x), () => visited.Count == 3);
            Assert.Equal(new[] { 3, 8, 5 }, visited);
        }

        [Fact]
        public async Task ForEachAsyncAwaitsEachInOrder()
        {
            var finished = new List<int>();
            await Numbers.ForEachAsync<int>(async (x, i) =>
            {
                // Delays of 9, 24, 15 and 30 ms would finish out of order if items overlapped, so
                // index order proves each is awaited before the next.
                await Task.Delay(x * 3);
                finished.Add(i);
            });
            Assert.Equal(new[] { 0, 1, 2, 3 }, finished);
        }

        [Fact]
        public async Task ParallelForEachNeverExceedsLimit()
        {
            var running = 0;
            var peak = 0;
            var done = 0;
            await Enumerable.Range(0, 20).ParallelForEachAsync(async (x, token) =>
            {
                var now = Interlocked.Increment(ref running);
                // The lock keeps the read-compare-write of peak from racing across tasks.
                lock (this) peak = Math.Max(peak, now);
                await Task.Delay(10 + x % 4 * 10, token);
                Interlocked.Decrement(ref running);
                Interlocked.Increment(ref done);
            }, 3);

            Assert.Equal(20, done);
            // A peak of exactly 3 shows the limit is both reached and never passed.
            Assert.Equal(3, peak);
        }

        [Fact]
        public async Task ParallelForEachThrowsWhenATaskFails()
        {
            await Assert.ThrowsAsync<InvalidOperationException>(() => Enumerable.Range(0, 20).ParallelForEachAsync(async (x, token) =>
            {
                await Task.Delay(10, token);
                // One failing item out of 20 must make the whole call throw.
                if (x == 1) throw new InvalidOperationException();
            }, 3));
        }
    }
}
