/*
 * Contract for showing the processing window as a dialog.
 */
namespace Bralenix.Services
{
    public interface IProcessingWindowService
    {
        void ShowDialog();
    }
}
