/*
 * Platform progress dialog: show it, update the value and caption, then hide it.
 */
namespace SDF3Konfigurator.Models
{
    public interface IProgressDlg
    {
        void ShowDlg();
        void SetProgressData(int value, string title);
        void HideDlg();
    }
}
