/*
 * Binds a form of communication settings to a view model and saves changes back. The constructor
 * pairs each control with a ConfigType key in a ConfigurablePage and starts loading. OnAppearing
 * waits until the view model reports Loaded, then fills the controls through LoadFormAssign.
 * SaveAssign is called from the save button, and from each switch toggle once isLoading is false,
 * so toggles raised before the form is filled are not written back.
 */
using Acr.UserDialogs;
using SDF3Konfigurator.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationConfigPage : ContentPage
    {
        private CommunicationConfigViewModel viewModel;
        private ConfigurablePage configDefinition;
        /// <summary>
        /// Starts true and is cleared only at the end of OnAppearing, so switch events fired during
        /// construction and form filling do not trigger a save.
        /// </summary>
        private bool isLoading = true;
        public CommunicationConfigPage()
        {
            //Inicjalizacja
            isLoading = true;
            InitializeComponent();
            BindingContext = viewModel = new CommunicationConfigViewModel();
            configDefinition = new ConfigurablePage();
            // The same configDefinition is used later by LoadFormAssign and SaveAssign, so a
            // control not added here is left out of both.
            configDefinition.AddAssign((int)ConfigType.INTERNET_IFACE, internet_iface);
            configDefinition.AddAssign((int)ConfigType.NETWORK_MONITOR, network_monitor);
            configDefinition.AddAssign((int)ConfigType.REFRESH_TIME, refresh_time);
            configDefinition.AddAssign((int)ConfigType.PING_ENABLE, ping_enable);
            configDefinition.AddAssign((int)ConfigType.PING_ADDRESS, ping_address);
            configDefinition.AddAssign((int)ConfigType.MQTT_ENABLED, mqtt_enable);
            configDefinition.AddAssign((int)ConfigType.PROXY_ACTIVE, proxy_active);
            configDefinition.AddAssign((int)ConfigType.PROXY_URL, proxy_url);
            configDefinition.AddAssign((int)ConfigType.PROXY_PORT, proxy_port);
            configDefinition.AddAssign((int)ConfigType.PROXY_OPTIONS, proxy_options);
            configDefinition.AddAssign((int)ConfigType.PROXY_USER, proxy_user);
            configDefinition.AddAssign((int)ConfigType.PROXY_PASS, proxy_pass);
            // Loading runs through the command; OnAppearing does not await it but polls
            // viewModel.Loaded instead.
            viewModel.LoadItemsCommand.Execute(null);
            // A default selection applied before the stored configuration is loaded in
            // OnAppearing.
            internet_iface.SelectedIndex = 0;
            AdwancedStack.IsVisible = false;


        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Checks every 100 ms, and the controls are not filled until Loaded becomes true.
            while (!viewModel.Loaded)
            {
                await Task.Delay(100);
            }
            configDefinition.LoadFormAssign(viewModel);
            isLoading = false;
        }

  

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Writes the current control values through the view model into its ConfigDataStore,
            // then shows a short confirmation toast.
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", Plugin.Toast.Abstractions.ToastLength.Short);
        }

        private void ButtonAdvanced_Clicked(object sender, EventArgs e)
        {
            AdwancedStack.IsVisible = !AdwancedStack.IsVisible;
        }

        private void Internet_iface_SelectedIndexChanged(object sender, EventArgs e)
        {

        }


        private void Network_monitor_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private void Ping_enable_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private void MQTT_enable_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private async void Proxy_active_Toggled(object sender, ToggledEventArgs e)
        {

            // A password prompt appears only when proxy is switched on after loading, and
            // switching it off saves without a prompt.
            if (e.Value && !isLoading)
            {
                Switch switchbt = (Switch)sender;
                PromptResult i = await Acr.UserDialogs.UserDialogs.Instance.PromptAsync("Do włączenia aktywności proxy niezbędne jest hasło:", "Hasło", "Ok", "Anuluj");
                if (i.Ok)
                {
                    if (i.Text != "<PROXY_PASSWORD>")
                    {
                        // Resetting the switch raises Toggled again with Value false, and that
                        // call reaches the save below, so proxy off is what gets stored.
                        switchbt.IsToggled = false;
                        Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Niepoprawne hasło", Plugin.Toast.Abstractions.ToastLength.Short);
                        return;
                    }
                }
                else
                {
                    // Cancelling the prompt also turns the switch back off, which re-enters this
                    // handler in the same way.
                    switchbt.IsToggled = false;
                    return;
                }
            }
            // Reached when proxy is switched off, or when it is switched on and the entered text
            // matched.
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }
    }
}
