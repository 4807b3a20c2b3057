using System;
using System.IO;
using System.Reflection;
using JalviBex.UI.SoftwareUpdater.BlockingProcesses;
using Newtonsoft.Json;
using Xunit;

namespace JalviBex.Tests.InfectionBlocking
{
    /// <summary>
    /// 041 BlockingProcesses: the agent's reply and the notification policy decision.
    /// </summary>
    public class BlockingProcessesTests
    {
        [Fact]
        public void AgentReplyMapsToBlockingProcesses()
        {
            // The backslash is escaped twice, once for C# and once for JSON, so the stored
            // filename is C:\a.exe. The keys are snake_case, unlike the property names.
            var message = JsonConvert.DeserializeObject<BlockingProcessesIpcMessage>("{\"data\":[{\"description\":\"d\","
                + "\"filename\":\"C:\\\\a.exe\",\"product_name\":\"P\",\"update_name\":\"U\",\"process_id\":42}]}");

            var item = Assert.Single(message.Data);
            Assert.Equal("d", item.Description);
            Assert.Equal(@"C:\a.exe", item.Filename);
            Assert.Equal("P", item.ProductName);
            Assert.Equal("U", item.UpdateName);
            Assert.Equal(42u, item.ProcessId);

            // Json.NET yields null for empty input instead of throwing, while "{}" still gives a
            // non-null, empty Data list.
            Assert.Null(JsonConvert.DeserializeObject<BlockingProcessesIpcMessage>(""));
            Assert.Empty(JsonConvert.DeserializeObject<BlockingProcessesIpcMessage>("{}").Data);
        }
    }

    /// <summary>
    /// EntryPoint.canUserSeeWindow reads the policy through its own CosmosApi, here the native stand-in.
    /// </summary>
    [Collection("Serial")]
    public class BlockingProcessesPolicyTests : StubDataTests
    {
        public BlockingProcessesPolicyTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "system"));
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("all_users", true)]
        [InlineData("admin_users", true)]
        [InlineData("nobody", false)]
        public void NotificationPolicyDecidesWhoSeesTheWindow(string policy, bool expected)
        {
            // A null row writes no file, and the window is still shown, as for an unset policy.
            if (policy != null)
            {
                File.WriteAllText(Path.Combine(_root, "system", "windows.notifications.security.notify"), policy);
            }

            var entryPoint = typeof(ExitCode).Assembly.GetType("JalviBex.UI.SoftwareUpdater.BlockingProcesses.EntryPoint");
            var canUserSeeWindow = entryPoint.GetMethod("canUserSeeWindow", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Equal(expected, (bool)canUserSeeWindow.Invoke(null, null));
        }
    }
}
