/*
 * Task notification kinds numbered 0 to 2: Infection, Progress and Failure.
 */
namespace JalviBex.Sp.Api
{
    public enum FsSpTaskNotificationType
    {
        Infection,
        Progress,
        Failure
    }
}
