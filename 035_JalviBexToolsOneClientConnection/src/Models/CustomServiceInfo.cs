/*
 * Turns one user-typed address into the server, path and port fields of a custom service entry. It
 * also reports a validation error through WPF's IDataErrorInfo when that address yields no server
 * and single port.
 */
using System;
using System.Windows;

namespace JalviBex.Tools.OneClient.ConnectionChecker.Models
{
    class CustomServiceInfo : ServiceInfo, System.ComponentModel.IDataErrorInfo
    {
        public CustomServiceInfo()
        {
            // Every custom entry carries this same name, so the comparer can tell custom entries
            // apart only by their other fields.
            Name = "Custom";
        }

        public string Error => null;

        public string this[string columnName]
        {
            get
            {
                // An empty string tells WPF binding there is no error; only the Address column is
                // checked, and an empty address is never flagged.
                string e = "";
                if (columnName == "Address" && !string.IsNullOrEmpty(Address) && !IsValid())
                {
                    // Falls back to the built-in English text when the application resources lack
                    // this key.
                    e = Application.Current.TryFindResource("String.Error.InvalidCustomService") as string
                        ?? "Custom service address is invalid";
                }
                return e;
            }
        }

        private string _address;
        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                bool preferSSL;
                Uri addressUri = Helpers.CreateUriFromAddress(value, out preferSSL);
                if (addressUri != null)
                {
                    Server = addressUri.Host;
                    // PathAndQuery always starts with "/", which is dropped: "/api?x=1" becomes
                    // "api?x=1", and a bare "/" becomes "".
                    Path = addressUri.PathAndQuery == "/" ? "" : addressUri.PathAndQuery.Substring(1);
                    if (!preferSSL)
                    {
                        // The one port goes into exactly one list and the other is emptied, which
                        // is the shape IsValid accepts.
                        Ports = new ushort[] { (ushort)addressUri.Port };
                        SslPorts = new ushort[0];
                    }
                    else
                    {
                        Ports = new ushort[0];
                        SslPorts = new ushort[] { (ushort)addressUri.Port };
                    }
                }
                else
                {
                    // Clears every derived field so values parsed from an earlier address do not
                    // linger.
                    Server = null;
                    Path = "";
                    Ports = new ushort[0];
                    SslPorts = new ushort[0];
                }
            }
        }

        /// <summary>
        /// Valid means a known server and exactly one port in either list, so a list holding two
        /// ports fails.
        /// </summary>
        public bool IsValid()
        {
            return
                !string.IsNullOrEmpty(Server) &&
                ((Ports != null && Ports.Length == 1) || (SslPorts != null && SslPorts.Length == 1));
        }
    }
}
