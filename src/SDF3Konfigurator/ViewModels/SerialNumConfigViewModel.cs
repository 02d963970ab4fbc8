/*
 * Backs the serial number settings page: it sets the page title and exposes two commands.
 * SaveCommand runs Save, and GoBackCommand closes the modal page by popping it from the main
 * page's modal navigation stack.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using SDF3Konfigurator.Views;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Services;

namespace SDF3Konfigurator.ViewModels
{
    public partial class SerialNumConfigViewModel : ConfigViewModel
    {
        public Command SaveCommand { get; set; }
        public Command GoBackCommand { get; set; }
        public string SerialTitle { get; set; }

        public SerialNumConfigViewModel()
        {
            SerialTitle = "Ustawienia Numeru Seryjnego";
            SaveCommand = new Command(async () => await Save());
            GoBackCommand = new Command(async () => await GoBack());
        }

        Task GoBack()
        {
            return Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
