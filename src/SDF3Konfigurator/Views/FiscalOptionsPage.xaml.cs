/*
 * Code-behind for a settings form. The constructor maps config-type ids to controls in a
 * ConfigurablePage and starts loading items. OnAppearing polls every 100 ms until the view model
 * reports Loaded, then fills the controls and clears isLoading. After that, toggling a switch
 * saves at once, and the save button saves and shows a toast.
 */
using System;
using System.Collections.Generic;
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
    public partial class FiscalOptionsPage : ContentPage
    {
        FiscalOptionsViewModel viewModel;
        ConfigurablePage configDefinition;
        /// <summary>
        /// Blocks saves from Switch_Toggled while the controls are being filled, because setting a
        /// switch's value raises Toggled.
        /// </summary>
        bool isLoading = true;

        public FiscalOptionsPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = viewModel = new FiscalOptionsViewModel();
            taxRateToFiscal.ItemsSource = new List<string>() { "A", "B", "C", "D", "E", "F", "G" };

            configDefinition = new ConfigurablePage();
            configDefinition.AddAssign((int)ConfigType.PRODUCT_NAME, productName);
            configDefinition.AddAssign((int)ConfigType.CASH_REGISTER_NUMBER, cashRegisterNumber);
            configDefinition.AddAssign((int)ConfigType.TAX_RATE_TO_FISCAL, taxRateToFiscal);
            configDefinition.AddAssign((int)ConfigType.VST_PC2_ENABLE, vstPc2);
            configDefinition.AddAssign((int)ConfigType.CUSTOM_TIMESRV1, timeServer1);
            configDefinition.AddAssign((int)ConfigType.CUSTOM_TIMESRV2, timeServer2);

            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Polls instead of awaiting a signal; if Loaded never becomes true, the form is never
            // filled and saves stay blocked.
            while (!viewModel.Loaded)
                await Task.Delay(100);

            configDefinition.LoadFormAssign(viewModel);

            isLoading = false;
        }

        void BtnSave_Clicked(object sender, EventArgs e)
        {
            // Writes every mapped control's value under its config id.
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);

            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", ToastLength.Short);
        }

        private void Switch_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
        }
    }
}
