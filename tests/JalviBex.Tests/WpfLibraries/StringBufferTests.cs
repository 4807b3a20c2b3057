using System.Security;
using JalviBex.Wpf.Controls;
using Xunit;

namespace JalviBex.Tests.WpfLibraries
{
    public class StringBufferTests
    {
        [Fact]
        public void SecureString_IsCopiedAsUtf8_AndZeroedOnDispose()
        {
            var secure = new SecureString();
            // "é" takes two UTF-8 bytes, so two characters give three bytes.
            foreach (var c in "aé")
            {
                secure.AppendChar(c);
            }

            var buffer = new StringBuffer(secure);
            var bytes = buffer.UTF8ByteArray;
            Assert.Equal(new byte[] { 0x61, 0xC3, 0xA9 }, bytes);

            buffer.Dispose();
            // The array read before Dispose is the one Dispose clears, so the zeroing is visible
            // through it.
            Assert.All(bytes, b => Assert.Equal(0, b));
        }

        [Fact]
        public void NullSecureString_LeavesNoArray_AndDisposeIsSafe()
        {
            var buffer = new StringBuffer(null);

            Assert.Null(buffer.UTF8ByteArray);
            buffer.Dispose();
        }
    }
}
