using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalviBex.Api;
using JalviBex.Tools.OneClient.ConnectionChecker.Model;
using JalviBex.Tools.OneClient.ConnectionChecker.ViewModel;
using Xunit;

namespace JalviBex.Tests.Connectivity
{
    /// <summary>
    /// Tests in the "Serial" collection never run in parallel with each other in xUnit, so these
    /// tests do not overlap with others that use the same collection.
    /// </summary>
    [Collection("Serial")]
    public class WizardTests
    {
        [Fact]
        public void DataSelectsTheDefaultProductAndCascades()
        {
            using (var server = new LoopbackServer())
            {
                var data = new Data(server.Settings(1004));
                var users = new UsersViewModel(data);
                var request = new RequestViewModel(data);

                Assert.Equal("Email and Server Security", data.SelectedProduct.Name);
                Assert.Equal("ESS", data.SelectedEnvironment.Name);

                data.SelectedProduct = data.Products.First(p => p.Name == "Elements agent");
                Assert.Equal(6, data.Environments.Count());
                // Changing the product clears the environment choice and the service list instead
                // of carrying them over.
                Assert.Null(data.SelectedEnvironment);
                Assert.Empty(data.Services);

                var proxy = new Uri("http://127.0.0.1:3128/");
                Assert.True(data.AddCustomProxy(proxy));
                // Uri turns an empty path into "/", so this is the same proxy as above and
                // AddCustomProxy reports the duplicate by returning false.
                Assert.False(data.AddCustomProxy(new Uri("http://127.0.0.1:3128")));

                // Index 1 of the users list stands for LocalSystem.
                users.Users[1].IsSelected = true;
                Assert.Equal(new[] { UserType.LocalSystem }, data.SelectedUsers);

                data.SelectedEnvironment = data.Environments.First();
                request.Services.Last().IsSelected = true;
                Assert.Single(data.SelectedServices);
                // A custom endpoint goes to the front of the service list and clears the existing
                // service selection.
                data.AddCustomEndPoint(new EndPoint(server.Missing));
                Assert.Equal(new[] { server.Missing.AbsoluteUri, "Updates" }, request.Services.Select(s => s.Value.Name));
                Assert.Empty(data.SelectedServices);
            }
        }

        [Fact]
        public void ResponsePageChecksEveryEndPointAndCountsErrors()
        {
            using (var server = new LoopbackServer())
            {
                var data = new Data(new SettingsApi(LoopbackServer.Provider()));
                data.SelectedUsers = new[] { UserType.CurrentUser };
                data.AddCustomEndPoint(new EndPoint(server.Ok));
                data.AddCustomEndPoint(new EndPoint(server.Missing));
                var response = new ResponseViewModel(data, Task.CompletedTask);
                var context = new PumpedContext();
                var previous = SynchronizationContext.Current;
                // This context is installed before DoWorkAsync, so continuations captured there
                // are queued here and run on the test thread inside Pump.
                SynchronizationContext.SetSynchronizationContext(context);
                try
                {
                    response.WorkFinished += (s, e) => context.Finished = true;
                    response.DoWorkAsync();
                    context.Pump(TimeSpan.FromSeconds(60));
                }
                finally
                {
                    // Restoring the previous context keeps later code on this thread from posting
                    // to a queue that nobody drains.
                    SynchronizationContext.SetSynchronizationContext(previous);
                }

                var rows = response.ServiceResults.SelectMany(s => s.EndPointResults)
                    .SelectMany(e => e.ProxyResults.SelectMany(p => p.UserResults).Select(u => new { e.EndPoint.Uri, u.Status })).ToArray();
                Assert.Equal(new ConnectionStatus?[] { ConnectionStatus.Success, ConnectionStatus.Failed },
                    new[] { server.Ok, server.Missing }.Select(uri => rows.Single(r => r.Uri == uri).Status));
                Assert.True(response.HasErrors);
                // Once the work has finished, Progress reads -1.
                Assert.Equal(-1d, response.Progress);
                Assert.False(response.IsWorking);
            }
        }

        /// <summary>Runs posted continuations on the test thread until the work finishes.</summary>
        private sealed class PumpedContext : SynchronizationContext
        {
            private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _queue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();
            public bool Finished { get; set; }

            /// <summary>
            /// Only Post is overridden, so Send keeps the base behaviour.
            /// </summary>
            public override void Post(SendOrPostCallback d, object state) => _queue.Add(Tuple.Create(d, state));

            public void Pump(TimeSpan timeout)
            {
                var end = DateTime.UtcNow + timeout;
                while (!Finished && DateTime.UtcNow < end)
                {
                    // The 100 ms wait lets the loop check Finished and the deadline again even
                    // when nothing was posted.
                    if (_queue.TryTake(out var item, 100)) item.Item1(item.Item2);
                }
                Assert.True(Finished, "The check did not finish");
            }
        }
    }
}
