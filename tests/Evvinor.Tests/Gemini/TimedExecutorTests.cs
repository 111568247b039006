/*
 * Checks when TimedExecutor starts and stops running its action, mostly by waiting on handles
 * rather than sleeping, and that a ScheduledExecutor whose action disposes it still lets Execute
 * return without throwing.
 */
using System;
using System.Threading;
using Evvinor.Gemini.Utility.Basic;
using Evvinor.Utility.Basic;
using Xunit;

namespace Evvinor.Tests.Gemini
{
    public class TimedExecutorTests
    {
        [Fact]
        public void SemPeriodo_NaoDispara_AteChange()
        {
            var runs = 0;
            using (var fired = new ManualResetEventSlim())
            using (var executor = new TimedExecutor(() => { Interlocked.Increment(ref runs); fired.Set(); }))
            {
                // An executor built without a period does not fire on its own within 300 ms.
                Assert.False(fired.Wait(300));
                Assert.Equal(0, runs);

                // Change with a 50 ms due time and period starts it; the long wait only allows for
                // slow machines.
                executor.Change(TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50));
                Assert.True(fired.Wait(10000));
            }
        }

        [Fact]
        public void Periodo_RepeteAteStop()
        {
            var runs = 0;
            using (var twice = new CountdownEvent(2))
            using (var executor = new TimedExecutor(() => { Interlocked.Increment(ref runs); if (!twice.IsSet) twice.Signal(); }, TimeSpan.FromMilliseconds(50)))
            {
                Assert.True(twice.Wait(10000));

                executor.Stop();
                // The first sleep lets any tick already in progress finish before the count is
                // sampled.
                Thread.Sleep(200);
                var stopped = Volatile.Read(ref runs);
                Thread.Sleep(400);
                // The count must stay the same for the next 400 ms after Stop.
                Assert.Equal(stopped, Volatile.Read(ref runs));
            }
        }

        [Fact]
        public void ScheduledExecutor_DisposeDuranteAAcao_NaoLancaAoRetomar()
        {
            ScheduledExecutor executor = null;
            // The action disposes the very executor that is running it.
            executor = new ScheduledExecutor(() => executor.Dispose(), Scheduler.Monthly(1, 0, 0));

            // The test passes if Execute returns without an exception.
            executor.Execute();
        }
    }
}
