using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JalviBex.About;
using JalviBex.OneClient;
using JalviBex.Tests.Foundation;
using Microsoft.Win32;
using Xunit;

namespace JalviBex.Tests.SmallApps
{
    public class AboutTests
    {
        private class TestItem : AboutItem
        {
            public TestItem(string fileName, string type) : base(1, "n", fileName, type) { }
            public string Fix(string path) => FixPath(path);
            public PreProcessor Processor => GetPreProcessorByType();
        }

        [Fact]
        public void TextNoticeSplitsLinesAndReplacesCopyrightTokens()
        {
            Assert.Equal(new[] { "a", "b", "\u00A9 x \u00A9" }, new TextPreProcessor().Process("a\r\nb\n(c) x &copy;"));
        }

        [Theory]
        [InlineData("x<br/>y\r\n<br />z", new[] { "x", "y", "z" })]
        [InlineData("", new[] { "" })]
        public void HtmlNoticeSplitsOnlyAtBreakTags(string html, string[] expected)
        {
            Assert.Equal(expected, new HtmlPreProcessor().Process(html));
        }

        [Fact]
        public void LinksResolvePwdToTheNoticeFolder()
        {
            Assert.Equal("/opt/x/lic.html", new TestItem("/opt/x/about.txt", "f").Fix("%PWD%\\lic.html"));
        }

        [Theory]
        [InlineData("f", typeof(TextPreProcessor))]
        [InlineData("h", typeof(HtmlPreProcessor))]
        public void OnlyTypeFIsPlainText(string type, System.Type expected)
        {
            Assert.IsType(expected, new TestItem("/x", type).Processor);
        }
    }

    [Collection("Serial")]
    public class AboutRegistryTests
    {
        // Third-party notices are listed as "priority;type;name" = file under <RootRegistry>\About and,
        // in the default namespace, <CompanyRegistry>\About; a file already listed keeps its first entry.
        [Fact]
        public void NoticesAreCollectedFromBothAboutKeys()
        {
            string root = Resolvers.RootRegistry + "\\About", company = Resolvers.CompanyRegistry + "\\About";
            using (new RegistryValues()
                .Set(root, "20;f;Zeta", "/n/zeta.txt")
                .Set(root, "5;h;Alpha", "/n/alpha.html")
                .Set(root, "bad;name", "/n/bad.txt")
                .Set(company, "1;f;Other", "/n/zeta.txt", view: RegistryView.Registry64)
                .Set(company, "7;f;Company", "/n/company.txt", view: RegistryView.Registry64))
            {
                var items = new TestItems().Collect()
                    .Select(i => $"{i.Priority};{i.Name};{i.FileName}").OrderBy(s => s).ToList();

                Assert.Equal(new[] { "20;Zeta;/n/zeta.txt", "5;Alpha;/n/alpha.html", "7;Company;/n/company.txt" }, items);
            }
        }

        private class TestItems : AboutItems
        {
            public List<AboutItem> Collect()
            {
                CollectItems();
                return (List<AboutItem>)typeof(AboutItems).GetField("_items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            }
        }
    }
}
