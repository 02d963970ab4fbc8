/*
 * Lets the user edit the value of one configuration item. The editor depends on the item's type:
 * free text, a yes/no value picker, or a payment picker. The constructor picks the editor by
 * looking up the type in two static lists. For either picker it sends "GetConfigItemById" through
 * MessagingCenter, and the subscription registered just before it handles the
 * "GetConfigItemByIdResult" reply by preselecting the picker. Saving copies the chosen value into
 * value1, publishes "UpdateConfigItem", shows a confirmation and leaves the page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SDF3Konfigurator.ViewModels;
using SDF3Konfigurator.Models;
using System.Diagnostics;
using static SDF3Konfigurator.Services.ConfigDataStore;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigItemDetailPage : ContentPage
    {
        // config item types set by picker, other than the coin types
        private static readonly int[] pickerTypes =
        {
            (int)ConfigType.DHCP, (int)ConfigType.ACTIVE, (int)ConfigType.WDHCP, (int)ConfigType.WACTIVE, (int)ConfigType.WHIDDEN,
            (int)ConfigType.COM5, (int)ConfigType.ACTIVE3G, (int)ConfigType.CD_Active, (int)ConfigType.CDI_Active,
            (int)ConfigType.CDIP0_Active, (int)ConfigType.CDIP1_Active, (int)ConfigType.CDIP2_Active, (int)ConfigType.CDIP3_Active,
            (int)ConfigType.CDIP4_Active, (int)ConfigType.CDIP5_Active,
            (int)ConfigType.CD_ccT0_Active, (int)ConfigType.CD_ccT1_Active, (int)ConfigType.CD_ccT2_Active,
            (int)ConfigType.CD_ccT0_0_Active, (int)ConfigType.CD_ccT0_1_Active, (int)ConfigType.CD_ccT0_2_Active,
            (int)ConfigType.CD_ccT0_3_Active, (int)ConfigType.CD_ccT0_4_Active, (int)ConfigType.CD_ccT0_5_Active,
            (int)ConfigType.CD_ccT0_6_Active, (int)ConfigType.CD_ccT0_7_Active, (int)ConfigType.CD_ccT0_8_Active,
            (int)ConfigType.CD_ccT0_9_Active, (int)ConfigType.CD_ccT0_10_Active, (int)ConfigType.CD_ccT0_11_Active,
            (int)ConfigType.CD_ccT0_12_Active, (int)ConfigType.CD_ccT0_13_Active, (int)ConfigType.CD_ccT0_14_Active,
            (int)ConfigType.CD_ccT0_15_Active,
            (int)ConfigType.CD_ccT1_0_Active, (int)ConfigType.CD_ccT1_1_Active, (int)ConfigType.CD_ccT1_2_Active,
            (int)ConfigType.CD_ccT1_3_Active, (int)ConfigType.CD_ccT1_4_Active, (int)ConfigType.CD_ccT1_5_Active,
            (int)ConfigType.CD_ccT1_6_Active, (int)ConfigType.CD_ccT1_7_Active, (int)ConfigType.CD_ccT1_8_Active,
            (int)ConfigType.CD_ccT1_9_Active, (int)ConfigType.CD_ccT1_10_Active, (int)ConfigType.CD_ccT1_11_Active,
            (int)ConfigType.CD_ccT1_12_Active, (int)ConfigType.CD_ccT1_13_Active, (int)ConfigType.CD_ccT1_14_Active,
            (int)ConfigType.CD_ccT1_15_Active,
            (int)ConfigType.CD_ccT2_0_Active, (int)ConfigType.CD_ccT2_1_Active, (int)ConfigType.CD_ccT2_2_Active,
            (int)ConfigType.CD_ccT2_3_Active, (int)ConfigType.CD_ccT2_4_Active, (int)ConfigType.CD_ccT2_5_Active,
            (int)ConfigType.CD_ccT2_6_Active, (int)ConfigType.CD_ccT2_7_Active, (int)ConfigType.CD_ccT2_8_Active,
            (int)ConfigType.CD_ccT2_9_Active, (int)ConfigType.CD_ccT2_10_Active, (int)ConfigType.CD_ccT2_11_Active,
            (int)ConfigType.CD_ccT2_12_Active, (int)ConfigType.CD_ccT2_13_Active, (int)ConfigType.CD_ccT2_14_Active,
            (int)ConfigType.CD_ccT2_15_Active,
            (int)ConfigType.CD_MDB0_Active, (int)ConfigType.CD_MDB1_Active, (int)ConfigType.CD_MDB2_Active,
            (int)ConfigType.CD_MDB0_0_Active, (int)ConfigType.CD_MDB0_1_Active, (int)ConfigType.CD_MDB0_2_Active,
            (int)ConfigType.CD_MDB0_3_Active, (int)ConfigType.CD_MDB0_4_Active, (int)ConfigType.CD_MDB0_5_Active,
            (int)ConfigType.CD_MDB0_6_Active, (int)ConfigType.CD_MDB0_7_Active, (int)ConfigType.CD_MDB0_8_Active,
            (int)ConfigType.CD_MDB0_9_Active, (int)ConfigType.CD_MDB0_10_Active, (int)ConfigType.CD_MDB0_11_Active,
            (int)ConfigType.CD_MDB0_12_Active, (int)ConfigType.CD_MDB0_13_Active, (int)ConfigType.CD_MDB0_14_Active,
            (int)ConfigType.CD_MDB0_15_Active,
            (int)ConfigType.CD_MDB1_0_Active, (int)ConfigType.CD_MDB1_1_Active, (int)ConfigType.CD_MDB1_2_Active,
            (int)ConfigType.CD_MDB1_3_Active, (int)ConfigType.CD_MDB1_4_Active, (int)ConfigType.CD_MDB1_5_Active,
            (int)ConfigType.CD_MDB1_6_Active, (int)ConfigType.CD_MDB1_7_Active, (int)ConfigType.CD_MDB1_8_Active,
            (int)ConfigType.CD_MDB1_9_Active, (int)ConfigType.CD_MDB1_10_Active, (int)ConfigType.CD_MDB1_11_Active,
            (int)ConfigType.CD_MDB1_12_Active, (int)ConfigType.CD_MDB1_13_Active, (int)ConfigType.CD_MDB1_14_Active,
            (int)ConfigType.CD_MDB1_15_Active,
            (int)ConfigType.CD_MDB2_0_Active, (int)ConfigType.CD_MDB2_1_Active, (int)ConfigType.CD_MDB2_2_Active,
            (int)ConfigType.CD_MDB2_3_Active, (int)ConfigType.CD_MDB2_4_Active, (int)ConfigType.CD_MDB2_5_Active,
            (int)ConfigType.CD_MDB2_6_Active, (int)ConfigType.CD_MDB2_7_Active, (int)ConfigType.CD_MDB2_8_Active,
            (int)ConfigType.CD_MDB2_9_Active, (int)ConfigType.CD_MDB2_10_Active, (int)ConfigType.CD_MDB2_11_Active,
            (int)ConfigType.CD_MDB2_12_Active, (int)ConfigType.CD_MDB2_13_Active, (int)ConfigType.CD_MDB2_14_Active,
            (int)ConfigType.CD_MDB2_15_Active
        };

        // config item types set by the payment picker
        private static readonly int[] coinTypes =
        {
            (int)ConfigType.CDIP0_CoinType, (int)ConfigType.CDIP1_CoinType, (int)ConfigType.CDIP2_CoinType, (int)ConfigType.CDIP3_CoinType,
            (int)ConfigType.CDIP4_CoinType, (int)ConfigType.CDIP5_CoinType,
            (int)ConfigType.CD_ccT0_0_CoinType, (int)ConfigType.CD_ccT0_1_CoinType, (int)ConfigType.CD_ccT0_2_CoinType,
            (int)ConfigType.CD_ccT0_3_CoinType, (int)ConfigType.CD_ccT0_4_CoinType, (int)ConfigType.CD_ccT0_5_CoinType,
            (int)ConfigType.CD_ccT0_6_CoinType, (int)ConfigType.CD_ccT0_7_CoinType, (int)ConfigType.CD_ccT0_8_CoinType,
            (int)ConfigType.CD_ccT0_9_CoinType, (int)ConfigType.CD_ccT0_10_CoinType, (int)ConfigType.CD_ccT0_11_CoinType,
            (int)ConfigType.CD_ccT0_12_CoinType, (int)ConfigType.CD_ccT0_13_CoinType, (int)ConfigType.CD_ccT0_14_CoinType,
            (int)ConfigType.CD_ccT0_15_CoinType,
            (int)ConfigType.CD_ccT2_0_CoinType, (int)ConfigType.CD_ccT2_1_CoinType, (int)ConfigType.CD_ccT2_2_CoinType,
            (int)ConfigType.CD_ccT2_3_CoinType, (int)ConfigType.CD_ccT2_4_CoinType, (int)ConfigType.CD_ccT2_5_CoinType,
            (int)ConfigType.CD_ccT2_6_CoinType, (int)ConfigType.CD_ccT2_7_CoinType, (int)ConfigType.CD_ccT2_8_CoinType,
            (int)ConfigType.CD_ccT2_9_CoinType, (int)ConfigType.CD_ccT2_10_CoinType, (int)ConfigType.CD_ccT2_11_CoinType,
            (int)ConfigType.CD_ccT2_12_CoinType, (int)ConfigType.CD_ccT2_13_CoinType, (int)ConfigType.CD_ccT2_14_CoinType,
            (int)ConfigType.CD_ccT2_15_CoinType,
            (int)ConfigType.CD_ccT1_0_CoinType, (int)ConfigType.CD_ccT1_1_CoinType, (int)ConfigType.CD_ccT1_2_CoinType,
            (int)ConfigType.CD_ccT1_3_CoinType, (int)ConfigType.CD_ccT1_4_CoinType, (int)ConfigType.CD_ccT1_5_CoinType,
            (int)ConfigType.CD_ccT1_6_CoinType, (int)ConfigType.CD_ccT1_7_CoinType, (int)ConfigType.CD_ccT1_8_CoinType,
            (int)ConfigType.CD_ccT1_9_CoinType, (int)ConfigType.CD_ccT1_10_CoinType, (int)ConfigType.CD_ccT1_11_CoinType,
            (int)ConfigType.CD_ccT1_12_CoinType, (int)ConfigType.CD_ccT1_13_CoinType, (int)ConfigType.CD_ccT1_14_CoinType,
            (int)ConfigType.CD_ccT1_15_CoinType,
            (int)ConfigType.CD_MDB0_0_CoinType, (int)ConfigType.CD_MDB0_1_CoinType, (int)ConfigType.CD_MDB0_2_CoinType,
            (int)ConfigType.CD_MDB0_3_CoinType, (int)ConfigType.CD_MDB0_4_CoinType, (int)ConfigType.CD_MDB0_5_CoinType,
            (int)ConfigType.CD_MDB0_6_CoinType, (int)ConfigType.CD_MDB0_7_CoinType, (int)ConfigType.CD_MDB0_8_CoinType,
            (int)ConfigType.CD_MDB0_9_CoinType, (int)ConfigType.CD_MDB0_10_CoinType, (int)ConfigType.CD_MDB0_11_CoinType,
            (int)ConfigType.CD_MDB0_12_CoinType, (int)ConfigType.CD_MDB0_13_CoinType, (int)ConfigType.CD_MDB0_14_CoinType,
            (int)ConfigType.CD_MDB0_15_CoinType,
            (int)ConfigType.CD_MDB2_0_CoinType, (int)ConfigType.CD_MDB2_1_CoinType, (int)ConfigType.CD_MDB2_2_CoinType,
            (int)ConfigType.CD_MDB2_3_CoinType, (int)ConfigType.CD_MDB2_4_CoinType, (int)ConfigType.CD_MDB2_5_CoinType,
            (int)ConfigType.CD_MDB2_6_CoinType, (int)ConfigType.CD_MDB2_7_CoinType, (int)ConfigType.CD_MDB2_8_CoinType,
            (int)ConfigType.CD_MDB2_9_CoinType, (int)ConfigType.CD_MDB2_10_CoinType, (int)ConfigType.CD_MDB2_11_CoinType,
            (int)ConfigType.CD_MDB2_12_CoinType, (int)ConfigType.CD_MDB2_13_CoinType, (int)ConfigType.CD_MDB2_14_CoinType,
            (int)ConfigType.CD_MDB2_15_CoinType,
            (int)ConfigType.CD_MDB1_0_CoinType, (int)ConfigType.CD_MDB1_1_CoinType, (int)ConfigType.CD_MDB1_2_CoinType,
            (int)ConfigType.CD_MDB1_3_CoinType, (int)ConfigType.CD_MDB1_4_CoinType, (int)ConfigType.CD_MDB1_5_CoinType,
            (int)ConfigType.CD_MDB1_6_CoinType, (int)ConfigType.CD_MDB1_7_CoinType, (int)ConfigType.CD_MDB1_8_CoinType,
            (int)ConfigType.CD_MDB1_9_CoinType, (int)ConfigType.CD_MDB1_10_CoinType, (int)ConfigType.CD_MDB1_11_CoinType,
            (int)ConfigType.CD_MDB1_12_CoinType, (int)ConfigType.CD_MDB1_13_CoinType, (int)ConfigType.CD_MDB1_14_CoinType,
            (int)ConfigType.CD_MDB1_15_CoinType
        };

        /// <summary>
        /// Holds the item being edited. Both type checks and the save handler read and write
        /// viewModel.ConfigItem, so it must be set before either check runs.
        /// </summary>
        ConfigItemDetailViewModel viewModel;
        /// <summary>
        /// Worked out once in the constructor. It decides both the initial visibility and which
        /// source the save handler reads from.
        /// </summary>
        private bool isPicker;
        /// <summary>
        /// Order matters here: the view model is stored, the editor kind is decided, the result
        /// subscription is registered, and only then is the request sent, so a reply delivered
        /// during Send is already handled.
        /// </summary>
        public ConfigItemDetailPage(ConfigItemDetailViewModel viewModel)
        {
            InitializeComponent();

            // The field must be assigned before checkIsPicker, which reads
            // viewModel.ConfigItem.type.
            BindingContext = this.viewModel = viewModel;
            isPicker = checkIsPicker();

            // SUBSCRIPTIONS
            MessagingCenter.Subscribe<ConfigItemDetailViewModel, ConfigItem>(this, "GetConfigItemByIdResult", async (obj, item) =>
            {
                // The picker is chosen from this page's own item type through isCoinType, not from
                // the type of the received item; only the received value1 is used.
                ConfigItem i = item;
                // The text entry is hidden on every reply, since a reply only arrives for picker
                // types.
                valueText.IsVisible = false;
                if (isCoinType())
                {
                    // Index 1 is chosen only when value1 exactly matches "gotówka"
                    // (case-sensitive). Any other value, including null, selects index 0.
                    paymentPicker.SelectedIndex = i.value1 == "gotówka" ? 1 : 0;
                    paymentPicker.IsVisible = true;
                    valuePicker.IsVisible = false;
                }
                else
                {
                    // As above, only an exact "yes" selects index 1; "Yes", "no", null or anything
                    // else selects index 0.
                    valuePicker.SelectedIndex = i.value1 == "yes" ? 1 : 0;
                    valuePicker.IsVisible = true;
                    paymentPicker.IsVisible = false;
                }
                
            });

            // For a text item, the text entry is shown and both pickers are hidden. For a picker
            // item, visibility is left to the reply handler, so no editor is shown until that
            // reply arrives.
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

        /// <summary>
        /// Builds a fixed sample item instead of taking one. It sends no messages and sets no
        /// visibility, and isPicker keeps its default false, so saving takes the text path.
        /// </summary>
        public ConfigItemDetailPage()
        {
            InitializeComponent();

            var item = new ConfigItem
            {
                name = "Config item 1",
                value1 = "This is an item value."
            };

            // The view model wraps the local sample item, so edits here only reach that sample
            // object.
            viewModel = new ConfigItemDetailViewModel(item);
            BindingContext = viewModel;
        }

        /// <summary>
        /// Picks the value source the same way the constructor picked the editor: isPicker first,
        /// then isCoinType to choose between the two pickers.
        /// </summary>
        private void BtnSaveConfItem_Clicked(object sender, EventArgs e)
        {
            if (isPicker)
            {
                if(isCoinType())
                {
                    // This relies on a selection existing, normally the index set by the reply
                    // handler. If SelectedItem were null, ToString would throw before anything is
                    // sent.
                    viewModel.ConfigItem.value1 = paymentPicker.SelectedItem.ToString();
                } else
                {
                    // value1 gets the picker entry's string form, which is the same string the
                    // reply handler later compares against "yes".
                    viewModel.ConfigItem.value1 = valuePicker.SelectedItem.ToString();
                }                
            } else
            {
                // The raw text is stored as typed, with no trimming or validation; it can be null
                // if the entry was never filled.
                viewModel.ConfigItem.value1 = valueText.Text;
            }

            // The edited item goes out as a message. The page does not wait for any confirmation
            // that the update was applied.
            MessagingCenter.Send<ConfigItemDetailPage, ConfigItem>(this, "UpdateConfigItem", viewModel.ConfigItem);
            // Neither DisplayAlert nor PopAsync is awaited, so the page is popped without waiting
            // for the alert to be dismissed.
            Application.Current.MainPage.DisplayAlert("Sukces", "Ustawienia zostały zapisane.", "OK");
            Navigation.PopAsync();
        }

        /**
         * Return true if current config item must be set by picker
         */
        private bool checkIsPicker()
        {
            // Writes the type to the debug output only; it does not affect the result.
            Debug.WriteLine("checkIsPicker for " + viewModel.ConfigItem.type);
            // A type counts as a picker type if it appears in either list. For example,
            // CDIP0_CoinType is not in pickerTypes but is in coinTypes, so the method returns
            // true, and isCoinType then routes it to the payment picker.
            if (!pickerTypes.Contains(viewModel.ConfigItem.type)
                && !coinTypes.Contains(viewModel.ConfigItem.type))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Coin types count as picker items too, so this narrower check is what separates the
        /// payment picker from the value picker in both the reply handler and the save handler.
        /// </summary>
        private bool isCoinType()
        {
            // This is a linear scan of the static array on every call; the result is not cached
            // the way isPicker is.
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
