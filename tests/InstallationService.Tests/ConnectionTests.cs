using System;
using System.Net.Sockets;
using System.Threading;
using Valvavel.InstallationService.Client;
using Valvavel.InstallationService.Common;
using Valvavel.InstallationService.Service;
using Xunit;

namespace InstallationService.Tests
{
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
                Assert.Throws<InstallServiceClientConnectionException>(() => client.IsInstallationRunning());
            }
        }

        [Fact]
        public void SubscribedClientReceivesCallbacksAndKeepsAlive()
        {
            using (var client = new InstallationServiceClient(_fixture.Port) { KeepAliveInterval = TimeSpan.FromMilliseconds(200) })
            {
                client.SubscribeNotifications();
                Assert.True(_fixture.WaitForLog("New subscription with session id"));

                client.SendTestNotification();
                Assert.True(_fixture.WaitForLog("test message from the installation service"));
                Assert.True(_fixture.WaitForLog("Keep alive for session id"));

                client.UnsubscribeNotifications();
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
            PathHelper.LastREPortNumber = _fixture.Port;
            using (var lost = new ManualResetEventSlim())
            using (var client = new InstallationServiceClient(port) { KeepAliveInterval = TimeSpan.FromMilliseconds(200) })
            {
                client.NotificationConnectionLost += (s, e) => lost.Set();
                client.SubscribeNotifications();
                service.Stop();
                Assert.True(lost.Wait(10000));
            }
            // The stopped host's callback channels stay listed (Mono keeps them Opened); a stopped
            // service process would have ended with them.
            ClientService.Subscribers.Clear();
        }
    }
}
