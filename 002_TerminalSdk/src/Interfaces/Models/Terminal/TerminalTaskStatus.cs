/*
 * Task states a completion can report, fixed at 0, 1 and 2.
 */
namespace Terminal.Sdk.Models
{
    public enum TerminalTaskStatus
    {
        InProcess = 0,
        Success = 1,
        Failed = 2
    }
}
