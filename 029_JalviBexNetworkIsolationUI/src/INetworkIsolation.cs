/*
 * Read-only network isolation state and message that the view model exposes.
 */
namespace JalviBex.NetworkIsolationUI {
    public interface INetworkIsolation {
        bool Enabled { get; }
        string Message {get;}
    }
}
