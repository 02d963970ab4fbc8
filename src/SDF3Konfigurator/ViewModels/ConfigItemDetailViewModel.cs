/*
 * Exposes one ConfigItem for the detail page and answers that page's MessagingCenter requests. It
 * writes updated items through the shared database connection and looks items up by id, sending
 * the found record back under GetConfigItemByIdResult.
 */
using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using System;
using Xamarin.Forms;

namespace SDF3Konfigurator.ViewModels
{
    public class ConfigItemDetailViewModel : BaseViewModel
    {
        public ConfigItem ConfigItem { get; set; }
        public ConfigItemDetailViewModel(ConfigItem configItem = null)
        {
            // Null-conditional access leaves Title null when no item is passed.
            Title = configItem?.title;
            ConfigItem = configItem;

            MessagingCenter.Subscribe<ConfigItemDetailPage, ConfigItem>(this, "UpdateConfigItem", async (obj, item) =>
            {
                await Globals.dbConnection.UpdateAsync(item);
                
            });

            MessagingCenter.Subscribe<ConfigItemDetailPage, ConfigItem>(this, "GetConfigItemById", async (obj, item) =>
            {
                var model = Globals.dbConnection.GetAsync<ConfigItem>(item.id).Result;

                MessagingCenter.Send<ConfigItemDetailViewModel, ConfigItem>(this, "GetConfigItemByIdResult", model);
            });

        }
    }
}
