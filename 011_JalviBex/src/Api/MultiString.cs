using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JalviBex.Api
{
    /// <summary>
    /// A native multi-string: each string as UTF-8 followed by a zero, and one more zero at the
    /// end (an empty list is two zeros). The block lives until Dispose.
    /// </summary>
    internal sealed class MultiString : IDisposable
    {
        private IntPtr _address;

        public MultiString(string[] strings)
        {
            var bytes = new System.Collections.Generic.List<byte>();
            foreach (var s in strings)
            {
                bytes.AddRange(Encoding.UTF8.GetBytes(s));
                bytes.Add(0);
            }
            if (strings.Length == 0)
            {
                bytes.Add(0);
            }
            bytes.Add(0);

            _address = Marshal.AllocHGlobal(bytes.Count);
            Marshal.Copy(bytes.ToArray(), 0, _address, bytes.Count);
        }

        ~MultiString()
        {
            Dispose();
        }

        public IntPtr GetAddress()
        {
            return _address;
        }

        public void Dispose()
        {
            if (_address != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(_address);
                _address = IntPtr.Zero;
            }
            GC.SuppressFinalize(this);
        }
    }
}
