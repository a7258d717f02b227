/*
 * Checks that a replay control link, built while a queuing synchronization context is current,
 * hands its report back through that context instead of raising it inside the constructor. The
 * test runs the single posted callback itself, after subscribing, and then expects Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Replay;
using Xunit;

namespace Tests
{
    public class ReplayControllerTests
    {
        /// <summary>
        /// Stores posted callbacks without running them, so the test chooses when the link's posted
        /// work happens.
        /// </summary>
        private class QueueContext : SynchronizationContext
        {
            public readonly List<Action> Posted = new List<Action>();
            public override void Post(SendOrPostCallback d, object state) { Posted.Add(() => d(state)); }
        }

        /// <summary>
        /// MainWindow subscribes after the constructor returns: a unit that refuses the link must
        /// not report it before the UI event that connected has returned.
        /// </summary>
        [Fact]
        public void RefusedLinkIsReportedOnlyAfterTheConnectingEventReturns()
        {
            var context = new QueueContext();
            var previous = SynchronizationContext.Current;
            // Restored in the finally block, so only the constructor sees the queuing context.
            SynchronizationContext.SetSynchronizationContext(context);
            ReplayControlInterface link;
            try { link = new ReplayControlInterface(0, IPAddress.Loopback, IPAddress.Loopback); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
            var disconnected = new ManualResetEventSlim();
            link.Disconnected += (s, e) => disconnected.Set();

            // Exactly one post is expected; running it below stands in for the UI event returning.
            Assert.Single(context.Posted);
            context.Posted[0]();
            Assert.True(disconnected.Wait(10000));
            link.Dispose();
        }
    }
}
