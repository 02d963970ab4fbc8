/*
 * Shows the serial-number settings page: when it appears, it starts loading through the view model
 * and waits for that load to finish. It then hands the same view model to
 * configDefinition.LoadFormAssign. Saving passes the view model and its ConfigDataStore to
 * configDefinition.SaveAssign, then shows a toast.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Serialization;
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Services;
using SDF3Konfigurator.ViewModels;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Plugin.Toast;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SerialNumConfigPage : ContentPage
    {

        private ConfigurablePage configDefinition;
        SerialNumConfigViewModel viewModel;
        public SerialNumConfigPage()
        {
            InitializeComponent();

            BindingContext = viewModel = new SerialNumConfigViewModel();
            configDefinition = new ConfigurablePage();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            viewModel.LoadItemsCommand.Execute(null);
            // ICommand.Execute returns void and cannot be awaited, so this polls Loaded every 100
            // ms instead.
            while (!viewModel.Loaded)
            {
                await Task.Delay(100);
            }

            // Runs only after Loaded is true, so LoadFormAssign receives the loaded data.
            configDefinition.LoadFormAssign(viewModel);

        }
        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
            CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!");
        }
    }
}
