/*
 * Supplies the coin detector settings title and two commands: saving through Save, and going back
 * by popping the current modal page off the navigation stack.
 */
using SDF3Konfigurator.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public partial class CoinsDetectorViewModel:ConfigViewModel
    {
        public string CDTitle { get; set; }

        public Command SaveCommand { get; set; }

        public Command GoBackCommand { get; set; }

        public CoinsDetectorViewModel()
        {
            CDTitle = "Ustawienia wykrywacza monet";
            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());
        }

        /// <summary>
        /// Returns the pop task so the command awaits it.
        /// </summary>
        private Task GoBack()
        {
            return App.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
