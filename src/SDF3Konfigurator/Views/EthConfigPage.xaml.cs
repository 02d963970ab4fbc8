using System;
using System.Threading.Tasks;
using SDF3Konfigurator.ViewModels;
using Plugin.Toast;
using Plugin.Toast.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EthConfigPage : ContentPage
    {
        EthConfigViewModel viewModel;
        ConfigurablePage configDefinition;
        bool isLoading = true;

        public EthConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new EthConfigViewModel();

            configDefinition = new ConfigurablePage();
            configDefinition.AddAssign(0, @interface);
            configDefinition.AddAssign(1, activeDHCP);
            configDefinition.AddAssign(2, address);
            configDefinition.AddAssign(3, netmask);
            configDefinition.AddAssign(4, gateway);
            configDefinition.AddAssign(5, firstDNS);
            configDefinition.AddAssign(6, secondDNS);
            configDefinition.AddAssign(7, thirdDNS);
            configDefinition.AddAssign(8, active);

            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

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
