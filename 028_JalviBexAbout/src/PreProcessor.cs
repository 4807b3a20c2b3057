using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace JalviBex.About
{
    class TextPreProcessor : PreProcessor
    {
        #region Implementation of PreProcessor

        protected override string[] GetSplitDelimiters()
        {
            // CRLF comes before LF, so a CRLF line end produces one split and no stray CR.
            return new[] { "\r\n", "\n" };
        }

        protected override string Replace(string data)
        {
            return data;
        }

        #endregion
    }

    class HtmlPreProcessor : PreProcessor
    {
        #region Implementation of PreProcessor

        protected override string[] GetSplitDelimiters()
        {
            return new[] { "<br />", "<br/>" };
        }

        protected override string Replace(string data)
        {
            var removedNewLines = data.Replace("\r", "");
            removedNewLines = removedNewLines.Replace("\n", "");
            return removedNewLines;
        }

        #endregion
    }

    abstract class PreProcessor
    {
        public List<string> Process(string data)
        {
            var dataWithReplacements = Replace(data);
            var dataWithCommonReplacent = ReplaceCommonTokens(dataWithReplacements);
            // StringSplitOptions.None keeps empty entries, so "a<br /><br />b" gives "a", "" and
            // "b", and empty input gives one empty string.
            var splits = dataWithCommonReplacent.Split(GetSplitDelimiters(), System.StringSplitOptions.None);

            return splits.ToList();
        }

        protected static string ReplaceCommonTokens(string data)
        {
            var copyright = '\u00A9';

            var replaced = data.Replace("&copy;", copyright.ToString());
            // Any literal "(c)" is also replaced, so "(c) Owner" becomes "© Owner".
            replaced = replaced.Replace("(c)", copyright.ToString());

            var copyrightUtf8Bytes = new byte[]{0xC2, 0xA9};

            var copyrightUtft8 = Encoding.Default.GetString(copyrightUtf8Bytes);

            replaced = replaced.Replace(copyrightUtft8.ToString(), copyright.ToString());

            return replaced;
        }

        abstract protected string[] GetSplitDelimiters();

        /// <summary>
        /// Replace runs before the common token replacement and the split, so subclasses receive
        /// the raw input.
        /// </summary>
        abstract protected string Replace(string data);
    }
}
