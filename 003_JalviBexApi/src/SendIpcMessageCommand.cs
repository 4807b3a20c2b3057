/*
 * Sends an IPC message described by a UI event's action. The action Context is a
 * semicolon-separated "channel;owner;type" string, which ParseActionContext turns into a channel
 * name, a channel owner and an integer message type; CanExecute only checks that this parse
 * succeeds. Execute takes the action Parameters as the body. For IPC_JSON actions it first parses
 * the body as a JSON object and stamps the event's RefId into it, then UTF-8 encodes it and posts
 * it through a sender from MakeIpcMessageSender. A new sender is made for each execution.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows.Input;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;

namespace JalviBex.Api
{
    public class SendIpcMessageCommand : ICommand
    {
        /// <summary>
        /// Transport seam: MakeIpcMessageSender returns an implementation, and Execute calls Send
        /// once with the parsed message type and the encoded bytes, which may be null.
        /// </summary>
        public interface IIPCMessageSender
        {
            void Send(int msgType, byte[] msg);
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public SendIpcMessageCommand()
        {
        }

        #region ICommand members

        public bool CanExecute(object parameter)
        {
            var uiEvent = parameter as UIEvent;
            // Parameters are not checked here, so an IPC_JSON action with invalid JSON still
            // reports as executable; Execute then returns without sending anything.
            return null != uiEvent && null != uiEvent.Action && null != ParseActionContext(uiEvent.Action.Context);
        }

        public void Execute(object parameter)
        {
            var uiEvent = parameter as UIEvent;
            if (null != uiEvent && null != uiEvent.Action)
            {
                var info = ParseActionContext(uiEvent.Action.Context);
                if (null != info)
                {
                    String message;
                    if (uiEvent.Action.Type == EventActionType.IPC_JSON)
                    {
                        // A null result means Parameters was not a valid JSON object;
                        // TweakJsonMessage has already logged it, and nothing is sent.
                        message = TweakJsonMessage(uiEvent.Action.Parameters, uiEvent.RefId);
                        if (null == message)
                            return;
                    }
                    else
                    {
                        message = uiEvent.Action.Parameters;
                    }

                    // For non-JSON actions, a null Parameters gives a null byte array that is
                    // passed to Send as is. IPC_JSON never reaches this line with null, because a
                    // null input becomes {"refId":...}.
                    var msgBytes = null == message ? null : Encoding.UTF8.GetBytes(message);

                    // A sender is created for each execution. The as-cast disposes it only if the
                    // implementation is IDisposable, as DefaultIpcMessageSender is.
                    var sender = MakeIpcMessageSender(info.Item1, info.Item2);
                    sender.Send(info.Item3, msgBytes);
                    (sender as IDisposable)?.Dispose();
                }
            }
        }

        /// <summary>
        /// Wraps one IpcClient for the given channel and owner; each Send posts one message, and
        /// Dispose releases the client.
        /// </summary>
        private class DefaultIpcMessageSender : IIPCMessageSender, IDisposable
        {
            private readonly IpcClient _client;

            public DefaultIpcMessageSender(string channelName, IpcChannelOwner owner)
            {
                _client = new IpcClient(channelName, owner);
            }

            [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Wrong warning.")]
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            public void Send(int msgType, byte[] msg)
            {
                _client.PostMessage(msgType, msg, false, null);
            }

            protected virtual void Dispose(bool disposing)
            {
                _client.Dispose();
            }
        }

        /// <summary>
        /// Only the first three parts are read and any extra parts are ignored. "Updates;US;7"
        /// gives ("Updates", User, 7), "Updates;US;7;x" gives the same, and "Updates;US" fails the
        /// length check. Every failure logs and returns null, which is the value both CanExecute
        /// and Execute test.
        /// </summary>
        private static Tuple<string, IpcChannelOwner, int> ParseActionContext(string actionContext)
        {
            if (null == actionContext)
                return null;

            var parts = actionContext.Split(';');
            if (parts.Length < 3)
            {
                _logger.Warn("Wrong format of action context");
                return null;
            }

            if (String.IsNullOrEmpty(parts[0]))
            {
                _logger.Warn("Wrong format of action context: channel name is empty");
                return null;
            }

            IpcChannelOwner owner;
            // Owner codes are compared exactly and case-sensitively, so "us" or " US" is rejected
            // as unknown.
            if ("LA" == parts[1])
            {
                owner = IpcChannelOwner.Administrator;
            }
            else if ("NS" == parts[1])
            {
                owner = IpcChannelOwner.NetworkService;
            }
            else if ("US" == parts[1])
            {
                owner = IpcChannelOwner.User;
            }
            else
            {
                _logger.Warn("Wrong format of action context: unknown channel owner");
                return null;
            }

            // Int32.Parse uses the default integer style, which accepts surrounding whitespace and
            // a leading sign, so " -3 " parses to -3.
            int msgType;
            try
            {
                // Int32.Parse also throws OverflowException for values out of range, for example
                // "99999999999", and that exception is caught below as well.
                msgType = Int32.Parse(parts[2], CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                _logger.Warn("Wrong format of action context: incorrect message type");
                return null;
            }
            catch (OverflowException)
            {
                _logger.Warn("Wrong format of action context: incorrect message type");
                return null;
            }

            return Tuple.Create(parts[0], owner, msgType);
        }

        /// <summary>
        /// A null msg becomes an empty object, so with refId 5 the result is {"refId":5}. '{"a":1}'
        /// becomes '{"a":1,"refId":5}', and an existing refId property is overwritten in place.
        /// Input that JObject.Parse rejects with a JsonReaderException is logged and gives null.
        /// </summary>
        private static string TweakJsonMessage(string msg, int refId)
        {
            JObject node;
            if (null == msg)
            {
                node = new JObject();
            }
            else
            {
                try
                {
                    node = JObject.Parse(msg);
                }
                catch (JsonReaderException ex)
                {
                    _logger.Warn(ex, "Invalid JSON: " + msg);
                    return null;
                }
            }

            node["refId"] = refId;

            // SerializeObject with no settings writes compact JSON without indentation.
            return JsonConvert.SerializeObject(node);
        }

        /// <summary>
        /// Virtual, so a subclass can return another IIPCMessageSender. Execute calls it once per
        /// message with the parsed channel name and owner.
        /// </summary>
        public virtual IIPCMessageSender MakeIpcMessageSender(string channelName, IpcChannelOwner owner)
        {
            return new DefaultIpcMessageSender(channelName, owner);
        }

        /// <summary>
        /// Tied to CommandManager.RequerySuggested, as in OpenUriCommand, so WPF decides when
        /// CanExecute is asked again.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        #endregion
    }
}
