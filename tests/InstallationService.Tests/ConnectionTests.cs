using System;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Valvavel.InstallationService.Client;
using Valvavel.InstallationService.ClientServiceInterface;
using Valvavel.InstallationService.Common;
using Valvavel.InstallationService.Service;
using Xunit;

namespace InstallationService.Tests
{
    /// <summary>
    /// All tests in this collection share one fixture and its running service, and xunit runs them
    /// one after another.
    /// </summary>
    [Collection("service")]
    public class ConnectionTests
    {
        private readonly ServiceFixture _fixture;

        public ConnectionTests(ServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ServiceStartsOnConfiguredPortAndStops()
        {
            var port = ServiceFixture.FreePort();
            // The service takes its port from LastREPortNumber when it starts. The value is set
            // back to the fixture's port afterwards, so later starts use the shared one.
            PathHelper.LastREPortNumber = port;
            var service = new TestRunService();
            service.Start();
            try
            {
                Assert.True(_fixture.WaitForLog("Service started at port " + port));
                using (var client = new InstallationServiceClient(port))
                {
                    Assert.False(client.IsInstallationRunning());
                }
            }
            finally
            {
                service.Stop();
                PathHelper.LastREPortNumber = _fixture.Port;
            }
            using (var client = new InstallationServiceClient(port))
            {
                // Once the host is stopped, nothing listens on the port. The failure reaches the
                // caller as InstallServiceClientConnectionException.
                Assert.Throws<InstallServiceClientConnectionException>(() => client.IsInstallationRunning());
            }
        }

        [Fact]
        public void SubscribedClientReceivesCallbacksAndKeepsAlive()
        {
            // A short keep-alive interval makes the keep-alive log line appear within the 5 s
            // wait.
            using (var client = new InstallationServiceClient(_fixture.Port) { KeepAliveInterval = TimeSpan.FromMilliseconds(200) })
            {
                client.SubscribeNotifications();
                Assert.True(_fixture.WaitForLog("New subscription with session id"));

                client.SendTestNotification();
                Assert.True(_fixture.WaitForLog("test message from the installation service"));
                Assert.True(_fixture.WaitForLog("Keep alive for session id"));

                client.UnsubscribeNotifications();
                // The text must match the service's log line exactly.
                Assert.True(_fixture.WaitForLog("Removed subscribtion with session id"));
            }
        }

        [Fact]
        public void LostConnectionIsReported()
        {
            var port = ServiceFixture.FreePort();
            PathHelper.LastREPortNumber = port;
            var service = new TestRunService();
            service.Start();
            // Set back right after Start, because the client below is given the port directly.
            PathHelper.LastREPortNumber = _fixture.Port;
            using (var lost = new ManualResetEventSlim())
            using (var client = new InstallationServiceClient(port) { KeepAliveInterval = TimeSpan.FromMilliseconds(200) })
            {
                client.NotificationConnectionLost += (s, e) => lost.Set();
                client.SubscribeNotifications();
                service.Stop();
                // The loss is detected through the failing keep-alives, and it must happen within
                // 10 s.
                Assert.True(lost.Wait(10000));
            }
            // The stopped host's callback channels stay listed (Mono keeps them Opened); a stopped
            // service process would have ended with them.
            ClientService.Subscribers.Clear();
        }

        [Fact]
        public void ResultReachesTheOtherClientsWhenOneIsGone()
        {
            var gone = new GoneClientCallback();
            using (var received = new ManualResetEventSlim())
            using (var client = new InstallationServiceClient(_fixture.Port))
            {
                client.InstallationFailed += (s, e) => received.Set();
                client.SubscribeNotifications();
                Assert.True(_fixture.WaitForLog("New subscription with session id"));
                // Put first, so the send to the dead callback is tried before the live client's.
                // The result must still reach the live client, and the dead callback must be
                // dropped from the list.
                ClientService.Subscribers.Insert(0, gone);
                try
                {
                    Valvavel.InstallationService.Service.InstallationService.SendResultToClient(new InstallationCompleteEventArgs { Result = ActionResult.Failed, Update = new Update { UpdateId = Guid.NewGuid() } });

                    Assert.True(received.Wait(10000));
                    Assert.DoesNotContain(gone, ClientService.Subscribers);
                }
                finally
                {
                    // Removed again in case an assertion failed before the service dropped it.
                    ClientService.Subscribers.Remove(gone);
                    client.UnsubscribeNotifications();
                }
            }
        }

        /// <summary>The callback of a client that ended without unsubscribing: still listed as open, every send fails.</summary>
        private sealed class GoneClientCallback : IClientServiceCallback, ICommunicationObject
        {
            /// <summary>
            /// Reporting Opened makes the service treat this callback as live and try to send to
            /// it.
            /// </summary>
            public CommunicationState State => CommunicationState.Opened;
            public void SendInstallationProgress(InstallationProgress progress) => throw new CommunicationException("client gone");
            public void SendInstallationResult(InstallationResult result) => throw new CommunicationException("client gone");
            public void OnTestMessage(string message, DateTime timestamp) => throw new CommunicationException("client gone");
            public event EventHandler Closed { add { } remove { } }
            public event EventHandler Closing { add { } remove { } }
            public event EventHandler Faulted { add { } remove { } }
            public event EventHandler Opened { add { } remove { } }
            public event EventHandler Opening { add { } remove { } }
            public void Abort() { }
            public void Close() { }
            public void Close(TimeSpan timeout) { }
            public IAsyncResult BeginClose(AsyncCallback callback, object state) => throw new NotSupportedException();
            public IAsyncResult BeginClose(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
            public void EndClose(IAsyncResult result) { }
            public void Open() { }
            public void Open(TimeSpan timeout) { }
            public IAsyncResult BeginOpen(AsyncCallback callback, object state) => throw new NotSupportedException();
            public IAsyncResult BeginOpen(TimeSpan timeout, AsyncCallback callback, object state) => throw new NotSupportedException();
            public void EndOpen(IAsyncResult result) { }
        }
    }
}
