/*
 * Shows and stores the Wi-Fi settings. The constructor pairs each ConfigType with the control that
 * holds it. OnAppearing starts the view model load, waits for it, and then fills the form. Saving
 * happens from the save button and from either switch. Each save first writes hex forms of the
 * SSID and password. The isLoading flag stops the switches from saving while the form is being
 * filled.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using SDF3Konfigurator.Utilities;
using System.Runtime.CompilerServices;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WlanConfigPage : ContentPage
    {
        /// <summary>
        /// Holds the ConfigType-to-control pairs added by AddAssign, which LoadFormAssign and
        /// SaveAssign both work from.
        /// </summary>
        ConfigurablePage configDefinition;
        WlanConfigViewModel viewModel;

        /// <summary>
        /// Stays true until OnAppearing has filled the form, so Toggled events raised by that fill
        /// do not trigger a save.
        /// </summary>
        bool isLoading = true;

        public WlanConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new WlanConfigViewModel();

            configDefinition = new ConfigurablePage();

            ContentPageHelper.WlanPage = this;

            configDefinition.AddAssign((int)ConfigType.WIFACE, @interface);
            configDefinition.AddAssign((int)ConfigType.WDHCP, activeDHCP);
            configDefinition.AddAssign((int)ConfigType.WSSID, ssid);
            configDefinition.AddAssign((int)ConfigType.WPASS, password);
            configDefinition.AddAssign((int)ConfigType.WADDRESS, address);
            configDefinition.AddAssign((int)ConfigType.WNETMASK, netmask);
            configDefinition.AddAssign((int)ConfigType.WGATEWAY, gateway);
            configDefinition.AddAssign((int)ConfigType.WDNS1, firstDNS);
            configDefinition.AddAssign((int)ConfigType.WDNS2, secondDNS);
            configDefinition.AddAssign((int)ConfigType.WDNS3, thirdDNS);
            configDefinition.AddAssign((int)ConfigType.WACTIVE, active);

            // The hex fields are registered like any other setting, so SaveAssign stores whatever
            // ConvertSSIDAndPWtoHex last wrote into them.
            configDefinition.AddAssign((int)ConfigType.WSSID_HEX, ssidHex);
            configDefinition.AddAssign((int)ConfigType.WPASS_HEX, passwordHex);
            configDefinition.AddAssign((int)ConfigType.WHIDDEN, ssidHidden);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            viewModel.LoadItemsCommand.Execute(null);

            // Polls every 100 ms without blocking the UI thread, so the form is filled only once
            // the view model reports Loaded.
            while (!viewModel.Loaded)
            {
                await Task.Delay(100);
            }

            configDefinition.LoadFormAssign(viewModel);
            isLoading = false;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            // The hex fields are refreshed from the current text before saving, so they match the
            // SSID and password being stored.
            ConvertSSIDAndPWtoHex();
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!",Plugin.Toast.Abstractions.ToastLength.Short);
        }

        private void ActiveDHCP_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                ConvertSSIDAndPWtoHex();
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        private void Active_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                ConvertSSIDAndPWtoHex();
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            }
        }

        /// <summary>
        /// Example: SSID "AB" gives UTF-8 bytes 0x41 0x42, BitConverter gives "41-42", and removing
        /// the dashes leaves "4142". A non-ASCII character adds several byte pairs.
        /// </summary>
        private void ConvertSSIDAndPWtoHex()
        {
            string ssidText = ssid.Text;
            string passwordText = password.Text;
            byte[] ssidBytes = System.Text.Encoding.UTF8.GetBytes(ssidText);
            byte[] passwordBytes = System.Text.Encoding.UTF8.GetBytes(passwordText);

            ssidHex.Text = BitConverter.ToString(ssidBytes).Replace("-", "");
            passwordHex.Text = BitConverter.ToString(passwordBytes).Replace("-", "");
        }
    }
}
