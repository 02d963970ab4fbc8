/*
 * Shows a coin-detector settings form that reads and writes configuration values through a
 * CoinsDetectorViewModel and its ConfigDataStore. A ConfigurablePage ties configuration IDs to
 * four form controls, fills them once the view model reports Loaded, and saves them on the save
 * button or on any switch toggle. The isLoading flag stops saves while the form is being filled.
 * Other buttons open related configuration pages.
 */
using System;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CoinsDetectorPage : ContentPage
    {
        CoinsDetectorViewModel viewModel;
        private ConfigurablePage configDefinition;

        /// <summary>
        /// True while values are being put into the controls, so the Toggled handlers do not save
        /// them back.
        /// </summary>
        private bool isLoading;

        public CoinsDetectorPage()
        {
            // Set before InitializeComponent so that any Toggled event raised while the controls
            // are built does not save.
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new CoinsDetectorViewModel();

            // Each AddAssign pairs a ConfigType value, cast to int, with a control. The load and
            // save calls below then work through these pairs.
            configDefinition = new ConfigurablePage();
            //powiązanie zmiennej z obiektem formularza
            configDefinition.AddAssign((int)ConfigType.CD_Active, cdactive);
            configDefinition.AddAssign((int)ConfigType.CD_CoinTimeout, timeout);
            configDefinition.AddAssign((int)ConfigType.CDI_Active, impactive);
            configDefinition.AddAssign((int)ConfigType.Aquarama_RS232_Active, aquarama_rs232_active);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Set again on every appearance, because LoadFormAssign changes the switches and would
            // otherwise trigger saves.
            isLoading = true;
            //Uruchom zaczytanie formularza
            viewModel.LoadItemsCommand.Execute(null);
            //Poczekać na załadowanie konfiguracji

            while (!viewModel.Loaded)
            {
                // Checks Loaded every 100 ms with no time limit, so the form stays unfilled for as
                // long as Loaded is false.
                await Task.Delay(100);
            }
            //Uruchomić parser formularza i przypisać odczytane wartości
            configDefinition.LoadFormAssign(viewModel);
            // Cleared only after every value is assigned, so later toggles come from the user.
            isLoading = false;
        }

        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Opened modally inside its own NavigationPage, unlike the pages opened by the other
            // buttons.
            await Navigation.PushModalAsync(new NavigationPage(new ModemConfigPage()));
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            //Uruchomić zapis konfiguracji z formularza
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            //Wyświetlić komunikat zapisania ustawień
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", Plugin.Toast.Abstractions.ToastLength.Short);
        }

        private void Cdactive_Toggled(object sender, ToggledEventArgs e)
        {
            // Saves the whole form, not only this switch, and shows no toast.
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private void Impactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private void AquaramaRs232Active_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        async void BtnImpulse_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new ImpulsesConfigPage());
        }

        async void BtnCCTalk_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new CcTalkConfigPage());
        }

        async void BtnMDB_Clicked(System.Object sender, System.EventArgs e)
        {
            await Navigation.PushAsync(new MdbConfigPage());
        }
    }
}
