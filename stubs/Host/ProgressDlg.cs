// Stands for Droid's progress dialog (ProgressDlg: a ProgressBarDialog with a title and a value): prints the title
// and value while it is shown.
using System.IO;
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.Host
{
    public class ProgressDlg : IProgressDlg
    {
        readonly TextWriter output;
        bool shown;

        public ProgressDlg(TextWriter output) => this.output = output;

        public void ShowDlg() => shown = true;

        public void SetProgressData(int value, string title)
        {
            if (shown) output.WriteLine($"Postęp: {title} ({value})");
        }

        public void HideDlg() => shown = false;
    }
}
