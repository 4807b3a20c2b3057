using JalviBex.TellaVex;
using Xunit;

namespace JalviBex.Tests.SmallApps
{
    public class TellaVexTests
    {
        // The consent text comes from --message=<Base64 UTF-8>; null makes the window use the default text.
        [Theory]
        [InlineData("app.exe --message=SGk=", "Hi")]
        [InlineData("a --message=SGk= --message=SG8=", "Ho")]
        [InlineData("a --message=Pz8/", "???")]
        [InlineData("a --MESSAGE=SGk= /x", "Hi")]
        [InlineData("a --message=", "")]
        [InlineData("a --message=abc", null)]
        [InlineData("a --message=SGk=x@", null)]
        [InlineData(null, null)]
        public void GetMessageDecodesTheLastMessageArgument(string commandLine, string expected)
        {
            Assert.Equal(expected, CommandLineParser.GetMessage(commandLine));
        }
    }
}
