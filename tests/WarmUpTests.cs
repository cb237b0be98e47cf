/*
 * Checks that a new WarmUp reports not ready, then becomes ready after Start, with no error and a
 * non-negative time.
 */
using System.Diagnostics;
using System.Threading;
using WELROFEN.SpreadDXNet;
using Xunit;

namespace WELROFEN.SpreadDXNet.Tests
{
    public class WarmUpTests
    {
        [Fact]
        public void Start_BecomesReadyWithoutError()
        {
            IWarmUp warmUp = new WarmUp();
            Assert.False(warmUp.IsReady());

            warmUp.Start();
            Stopwatch waited = Stopwatch.StartNew();
            // The 30-second cap keeps a warm-up that never finishes from hanging the test run.
            while (!warmUp.IsReady() && waited.ElapsedMilliseconds < 30000)
            {
                Thread.Sleep(10);
            }

            Assert.True(warmUp.IsReady());
            Assert.Equal("", warmUp.Error());
            Assert.True(warmUp.Milliseconds() >= 0);
        }
    }
}
