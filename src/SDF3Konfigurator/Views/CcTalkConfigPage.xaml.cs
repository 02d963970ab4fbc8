using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.ViewModels;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CcTalkConfigPage : ContentPage
    {
        ConfigurablePage configDefinition;
        CcTalkViewModel viewModel;
        int prevoiusIndex;
        private bool isLoading = true;

        public CcTalkConfigPage()
        {
            isLoading = true;
            InitializeComponent();

            BindingContext = this.viewModel = new CcTalkViewModel();
            configDefinition = new ConfigurablePage();
            pickcctalk.SelectedIndex = 0;
            pickpin.SelectedIndex = 0;
        }

        public void loadConfigDefinition()
        {
            ConfigurablePage pagedef = new ConfigurablePage();

            if (pickcctalk.SelectedIndex < 0 || pickpin.SelectedIndex < 0)
                return;

            int idx = 0;
            int start = 79;
            int done = 0;

            for (int c = 0; c < 3; c++)
            {
                configDefinition.ClearAssign();
                configDefinition.AddAssign(start + idx++, cctalkactive);
                configDefinition.AddAssign(start + idx++, cctalkid);

                if (c == pickcctalk.SelectedIndex)
                    break;
            }
            
            done = 0;
            idx = 0;
            start = 85;

            for (int c = 0; c < 3 && done==0; c++)
            {
                for (int p = 0; p < 16; p++)
                {
                    pagedef.ClearAssign();
                    pagedef.AddAssign(start + idx++, pinactive);
                    pagedef.AddAssign(start + idx++, cardactive);
                    pagedef.AddAssign(start + idx++, facevalue);

                    if (pickcctalk.SelectedIndex == c && pickpin.SelectedIndex == p)
                    {
                        done = 1;
                        break;
                    }
                }
            }
            configDefinition.copyConfig(pagedef);
        }

        async void loadConfiguration()
        {
            isLoading = true;
            viewModel.Loaded = false;
            viewModel.LoadItemsCommand.Execute(null);
            while (viewModel.Loaded == false)
                await Task.Delay(100);

            configDefinition.LoadFormAssign(viewModel);
            isLoading = false;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            loadConfiguration();
        }

        async void allowToSave()
        {
            ConfigItem p1 = viewModel.GetItemByTypeID(80);
            ConfigItem p2 = viewModel.GetItemByTypeID(82);
            ConfigItem p3 = viewModel.GetItemByTypeID(84);

            ConfigItem a1 = viewModel.GetItemByTypeID(79);
            ConfigItem a2 = viewModel.GetItemByTypeID(81);
            ConfigItem a3 = viewModel.GetItemByTypeID(83);

            if ((p1.value1 == p2.value1 && a1.value1 == "yes" && a2.value1 == "yes") || 
                (p1.value1 == p3.value1 && a1.value1 == "yes" && a3.value1 == "yes") ||
                (p2.value1 == p3.value1 && a2.value1 == "yes" && a3.value1 == "yes"))
            {
                Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Błąd! Identyfikatory aktywnych MDB muszą być różne! Zmień identyfikator i zapisz zmiany ponownie.", Plugin.Toast.Abstractions.ToastLength.Long);
            }
        }

        private void Pickcctalk_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            loadConfigDefinition();
            loadConfiguration();
        }
        private void Pickpin_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }

            loadConfigDefinition();
            loadConfiguration();
        }

        private void BtnSave_Clicked(object sender, EventArgs e)
        {
            Plugin.Toast.CrossToastPopUp.Current.ShowToastMessage("Zapisano ustawienia!", Plugin.Toast.Abstractions.ToastLength.Short);

            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        void pinSet(int id, bool value)
        {
            ConfigItem item = viewModel.GetItemByTypeID(id);

            if (value)
                item.value1 = "yes";
            else
                item.value1 = "no";

            viewModel.ConfigDataStore.UpdateItemAsync(item);
        }

        void setPins(bool value)
        {
            if (pickcctalk.SelectedIndex < 0)
                return;

            pinactive.IsToggled = value;

            switch(pickcctalk.SelectedIndex)
            {
                case 0:
                    {
                        pinSet(85, value);
                        pinSet(88, value);
                        pinSet(91, value);
                        pinSet(94, value);
                        pinSet(97, value);
                        pinSet(100, value);
                        pinSet(103, value);
                        pinSet(106, value);
                        pinSet(109, value);
                        pinSet(112, value);
                        pinSet(115, value);
                        pinSet(118, value);
                        pinSet(121, value);
                        pinSet(124, value);
                        pinSet(127, value);
                        pinSet(130, value);
                        break;
                    }
                case 1:
                    {
                        pinSet(133, value);
                        pinSet(136, value);
                        pinSet(139, value);
                        pinSet(142, value);
                        pinSet(145, value);
                        pinSet(148, value);
                        pinSet(151, value);
                        pinSet(154, value);
                        pinSet(157, value);
                        pinSet(160, value);
                        pinSet(163, value);
                        pinSet(166, value);
                        pinSet(169, value);
                        pinSet(172, value);
                        pinSet(175, value);
                        pinSet(178, value);
                        break;
                    }
                case 2:
                    {
                        pinSet(181, value);
                        pinSet(184, value);
                        pinSet(187, value);
                        pinSet(190, value);
                        pinSet(193, value);
                        pinSet(196, value);
                        pinSet(199, value);
                        pinSet(202, value);
                        pinSet(205, value);
                        pinSet(208, value);
                        pinSet(211, value);
                        pinSet(214, value);
                        pinSet(217, value);
                        pinSet(220, value);
                        pinSet(223, value);
                        pinSet(226, value);
                        break;
                    }
            }
        }

        private void btnPinsOFF_Clicked(object sender, EventArgs e)
        {
            setPins(false);
        }

        private void btnPinsOn_Clicked(object sender, EventArgs e)
        {
            setPins(true);
       }

        private void Cctalkactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }

        private void Pinactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }
        private void Cardactive_Toggled(object sender, ToggledEventArgs e)
        {
            if (!isLoading)
            {
                configDefinition.SaveAssign(viewModel, viewModel.ConfigDataStore);
                allowToSave();
            }
        }
    }
}
