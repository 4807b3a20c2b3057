/*
 * Defines two enumerations: the phases a scan passes through and the kinds of target it handles.
 */
namespace JalviBex.ScanWizard.View
{
    public enum ScanningPhase
    {
        Initial,
        MemoryScan,
        SystemScan,
        FileScan,
        Stopped,
        Done
    }

    public enum TargetType
    {
        System,
        File,
        NonFileObject
    }
}
