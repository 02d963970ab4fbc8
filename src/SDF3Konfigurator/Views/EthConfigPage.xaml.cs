/*
 * Ethernet configuration page: the constructor pairs each config key with its form control and
 * starts loading the view model, then OnAppearing waits for that load to finish before filling the
 * form from it. Saves go through the same key-to-control map into the view model's
 * ConfigDataStore, either from the save button or at once when either switch is toggled.
 */
using System;
using System.Threading.Tasks;
using SDF3Konfigurator.ViewModels;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EthConfigPage : ContentPage
    {
        EthConfigViewModel viewModel;
        ConfigurablePage configDefinition;
        /// <summary>
        /// Stays true until the form has been filled, so Toggled events raised while values are
        /// being loaded do not trigger a save.
        /// </summary>
        bool isLoading = true;

        public EthConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new EthConfigViewModel();

            configDefinition = new ConfigurablePage();
            configDefinition.AddAssign((int)ConfigType.INTERFACE, @interface);
            configDefinition.AddAssign((int)ConfigType.DHCP, activeDHCP);
            configDefinition.AddAssign((int)ConfigType.ADDRESS, address);
            configDefinition.AddAssign((int)ConfigType.NETMASK, netmask);
            configDefinition.AddAssign((int)ConfigType.GATEWAY, gateway);
            configDefinition.AddAssign((int)ConfigType.DNS1, firstDNS);
            configDefinition.AddAssign((int)ConfigType.DNS2, secondDNS);
            configDefinition.AddAssign((int)ConfigType.DNS3, thirdDNS);
            configDefinition.AddAssign((int)ConfigType.ACTIVE, active);

            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Polls every 100 ms with no timeout; if Loaded never becomes true the form is never
            // filled and isLoading stays true.
            while (!viewModel.Loaded)
                await Task.Delay(100);

            configDefinition.LoadFormAssign(viewModel);

            isLoading = false;
        }
		
		void BtnSave_Clicked(object sender, EventArgs e)
        {
			configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);

            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", ToastLength.Short);
        }

        private void ActiveDHCP_Toggled(object sender, ToggledEventArgs e)
        {
            // Switches save at once; other controls are written only when the save button is
            // clicked.
            if (!isLoading)
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
        }

        private void Active_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
        }
    }
}
