using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.ViewModels;
using SDF3Konfigurator.Models;
using System.Diagnostics;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigItemDetailPage : ContentPage
    {
        // config item types set by picker, other than the coin types
        private static readonly int[] pickerTypes =
        {
            1, 8, 12, 19, 418, 25, 26, 27, 29, 30, 37, 44, 51, 58, 65, 79, 81, 83,
            85, 88, 91, 94, 97, 100, 103, 106, 109, 112, 115, 118, 121, 124, 127, 130,
            133, 136, 139, 142, 145, 148, 151, 154, 157, 160, 163, 166, 169, 172, 175, 178,
            181, 184, 187, 190, 193, 196, 199, 202, 205, 208, 211, 214, 217, 220, 223, 226,
            229, 232, 235, 241, 244, 247, 250, 253, 256, 259, 262, 265, 268, 271, 274, 277,
            280, 283, 286, 289, 292, 295, 298, 301, 304, 307, 310, 313, 316, 319, 322, 325,
            328, 331, 334, 337, 340, 343, 346, 349, 352, 355, 358, 361, 364, 367, 370, 373,
            376, 379, 382
        };

        // config item types set by the payment picker
        private static readonly int[] coinTypes =
        {
            31, 38, 45, 52, 59, 66,
            86, 89, 92, 95, 98, 101, 104, 107, 110, 113, 116, 119, 122, 125, 128, 131,
            182, 185, 188, 191, 194, 197, 200, 203, 206, 209, 212, 215, 218, 221, 224, 227,
            134, 137, 140, 143, 146, 149, 152, 155, 158, 161, 164, 167, 170, 173, 176, 179,
            242, 245, 248, 251, 254, 257, 260, 263, 266, 269, 272, 275, 278, 281, 284, 287,
            338, 341, 344, 347, 350, 353, 356, 359, 362, 365, 368, 371, 374, 377, 380, 383,
            290, 293, 296, 299, 302, 305, 308, 311, 314, 317, 320, 323, 326, 329, 332, 335
        };

        ConfigItemDetailViewModel viewModel;
        private bool isPicker;
        public ConfigItemDetailPage(ConfigItemDetailViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = this.viewModel = viewModel;
            isPicker = checkIsPicker();

            // SUBSCRIPTIONS
            MessagingCenter.Subscribe<ConfigItemDetailViewModel, ConfigItem>(this, "GetConfigItemByIdResult", async (obj, item) =>
            {
                ConfigItem i = item;
                valueText.IsVisible = false;
                if (isCoinType())
                {
                    paymentPicker.SelectedIndex = i.value1 == "gotówka" ? 1 : 0;
                    paymentPicker.IsVisible = true;
                    valuePicker.IsVisible = false;
                }
                else
                {
                    valuePicker.SelectedIndex = i.value1 == "yes" ? 1 : 0;
                    valuePicker.IsVisible = true;
                    paymentPicker.IsVisible = false;
                }
                
            });

            if (!isPicker)
            {
                valueText.IsVisible = true;
                valuePicker.IsVisible = false;
                paymentPicker.IsVisible = false;
            }
            else
            {
                // send to get record by id to prepare picker value
                MessagingCenter.Send<ConfigItemDetailPage, ConfigItem>(this, "GetConfigItemById", viewModel.ConfigItem);
            }
        }

        public ConfigItemDetailPage()
        {
            InitializeComponent();

            var item = new ConfigItem
            {
                name = "Config item 1",
                value1 = "This is an item value."
            };

            viewModel = new ConfigItemDetailViewModel(item);
            BindingContext = viewModel;
        }

        private void BtnSaveConfItem_Clicked(object sender, EventArgs e)
        {
            if (isPicker)
            {
                if(isCoinType())
                {
                    viewModel.ConfigItem.value1 = paymentPicker.SelectedItem.ToString();
                } else
                {
                    viewModel.ConfigItem.value1 = valuePicker.SelectedItem.ToString();
                }                
            } else
            {
                viewModel.ConfigItem.value1 = valueText.Text;
            }

            MessagingCenter.Send<ConfigItemDetailPage, ConfigItem>(this, "UpdateConfigItem", viewModel.ConfigItem);
            Application.Current.MainPage.DisplayAlert("Sukces", "Ustawienia zostały zapisane.", "OK");
            Navigation.PopAsync();
        }

        /**
         * Return true if current config item must be set by picker
         */
        private bool checkIsPicker()
        {
            Debug.WriteLine("checkIsPicker for " + viewModel.ConfigItem.type);
            if (!pickerTypes.Contains(viewModel.ConfigItem.type)
                && !coinTypes.Contains(viewModel.ConfigItem.type))
            {
                return false;
            }
            return true;
        }

        private bool isCoinType()
        {
            if (coinTypes.Contains(viewModel.ConfigItem.type))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
