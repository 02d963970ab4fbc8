/*
 * Modal form that builds an Item with a fresh GUID id from the two text fields, broadcasts it
 * through MessagingCenter under "AddItem", then closes; Cancel only closes.
 */
using System;
using SDF3Konfigurator.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewItemPage : ContentPage
    {
        public NewItemPage()
        {
            InitializeComponent();
        }

        async void Save_Clicked(object sender, EventArgs e)
        {
            Item item = new Item() { Id = Guid.NewGuid().ToString(), Text = itemText.Text, Description = itemDescription.Text };

            // Sent before the modal is popped, so subscribers get the item while this page is
            // still on screen.
            MessagingCenter.Send(this, "AddItem", item);
            await Navigation.PopModalAsync();
        }

        async void Cancel_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
