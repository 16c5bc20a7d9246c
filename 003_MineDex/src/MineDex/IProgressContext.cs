/*
 * Contract for reporting progress and status, finishing, and checking cancellation.
 */
namespace MineDex
{
    public interface IProgressContext
    {
        void UpdateProgress(double progress);
        void UpdateStatus(string status);
        void Finish();
        bool Canceled { get; }
    }
}
