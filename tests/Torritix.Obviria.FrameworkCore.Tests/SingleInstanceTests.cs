/*
 * Starts two SingleInstance objects under one name, the second on a separate thread. The test
 * checks that the second reports AlreadyActive, and that the first raises ProcessArguments with
 * the second's arguments, marked as not a first run.
 */
using System;
using System.Threading;
using Torritix.Obviria.FrameworkCore.Shell;
using Xunit;

namespace Torritix.Obviria.FrameworkCore.Tests
{
    public class SingleInstanceTests
    {
        [Fact]
        public void LaterStartHandsItsArgumentsToTheFirstInstance()
        {
            // A fresh GUID-based name keeps this run from meeting an instance left by another test
            // or process.
            string name = "TorritixTest-" + Guid.NewGuid().ToString("N");
            using (var first = new SingleInstance(name, name))
            using (var received = new ManualResetEventSlim())
            {
                SingleInstanceEventArgs processed = null;
                first.ProcessArguments += (sender, e) => { processed = e; received.Set(); };
                Assert.True(first.IsFirstInstance);
                Assert.Equal(StartupResult.Success, first.Startup(new string[0]));

                var later = new Thread(() =>
                {
                    using (var second = new SingleInstance(name, name))
                    {
                        Assert.False(second.IsFirstInstance);
                        Assert.Equal(StartupResult.AlreadyActive, second.Startup(new[] { "/auto", "NewUpdatesToDownload" }));
                    }
                });
                later.Start();
                later.Join();

                // The event may arrive after the second thread has ended, so the test waits up to
                // five seconds on the reset event before reading processed.
                Assert.True(received.Wait(5000));
                Assert.False(processed.IsInFirstRun);
                Assert.Equal(new[] { "/auto", "NewUpdatesToDownload" }, processed.Arguments);
            }
        }
    }
}
