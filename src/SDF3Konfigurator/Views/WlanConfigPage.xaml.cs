using System;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.ViewModels;
using SDF3Konfigurator.Utilities;
using System.Runtime.CompilerServices;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WlanConfigPage : ContentPage
    {
        ConfigurablePage configDefinition;
        WlanConfigViewModel viewModel;

        bool isLoading = true;

        public WlanConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new WlanConfigViewModel();

            configDefinition = new ConfigurablePage();

            ContentPageHelper.WlanPage = this;

            configDefinition.AddAssign(9, @interface);
            configDefinition.AddAssign(12, activeDHCP);
            configDefinition.AddAssign(10, ssid);
            configDefinition.AddAssign(11, password);
            configDefinition.AddAssign(13, address);
            configDefinition.AddAssign(14, netmask);
            configDefinition.AddAssign(15, gateway);
            configDefinition.AddAssign(16, firstDNS);
            configDefinition.AddAssign(17, secondDNS);
            configDefinition.AddAssign(18, thirdDNS);
            configDefinition.AddAssign(19, active);

            configDefinition.AddAssign(407, ssidHex);
            configDefinition.AddAssign(408, passwordHex);
            configDefinition.AddAssign(418, ssidHidden);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            viewModel.LoadItemsCommand.Execute(null);

            while (!viewModel.Loaded)
            {
                await Task.Delay(100);
            }

            configDefinition.LoadFormAssign(viewModel);
            isLoading = false;
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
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
