/*
 * Backs the Ethernet settings page with a title and two commands: one awaits the Save inherited
 * from ConfigViewModel, the other closes the page.
 */
using System;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public partial class EthConfigViewModel : ConfigViewModel
    {
        public Command SaveCommand { get; set; }
        public Command GoBackCommand { get; set; }

        public string EthTitle { get; set; }

        public EthConfigViewModel()
        {
            EthTitle = "Ustawienia Ethernetu";

            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());
        }

        /// <summary>
        /// Pops the current modal page from the main page's modal stack and returns that task for
        /// the command lambda to await.
        /// </summary>
        private System.Threading.Tasks.Task GoBack()
        {
            return Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
