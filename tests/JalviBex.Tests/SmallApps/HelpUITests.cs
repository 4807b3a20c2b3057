using JalviBex.HelpUI;
using Xunit;

namespace JalviBex.Tests.SmallApps
{
    public class HelpUITests
    {
        // LateboundManager.ShowHelpUI starts the help window with "/Url=<file URI>".
        [Theory]
        [InlineData(new[] { "/x", "/Url=file:///C:/a.html", "/Url=b" }, "file:///C:/a.html")]
        [InlineData(new[] { "/url=x" }, null)]
        [InlineData(new string[0], null)]
        [InlineData(new[] { "/Url=" }, "")]
        public void UrlIsTheFirstCaseSensitiveUrlArgument(string[] args, string expected)
        {
            Assert.Equal(expected, new ProgramOptions(args).Url);
        }
    }
}
