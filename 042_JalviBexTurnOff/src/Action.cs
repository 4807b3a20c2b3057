/*
 * Enumerates the features a turn-off request can target, plus sentinel values.
 */
namespace JalviBex.TurnOff
{
    public enum Action
    {
        Undefined = 0,
        TurnOffAntiVirus = 1,
        TurnOffFirewall = 2,
        TurnOffRealTimeScanning = 3,
        TurnOffDeepGuard = 4,
        Invalid = 5
    }
}
