/*
 * Edits one new profile on a modal page through data binding, then either discards it or publishes
 * it to MessagingCenter subscribers under "AddProfile" before closing.
 */
using SDF3Konfigurator.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SDF3Konfigurator.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        Profile profile = new Profile();
        public EditProfilePage()
        {
            InitializeComponent();
            profile.name = "Profil";
            profile.created = DateTime.Now;
            profile.attr = 0;
            // Binding only the stack layout makes its controls write straight into this profile
            // instance.
            stackLayout.BindingContext = profile;
        }

        public Profile getProfile()
        {
            return profile;
        }

        async void ToolbarItem_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
         
        }

        async void ToolbarItem_Clicked_1(object sender, EventArgs e)
        {
            // Sending before popping lets subscribers receive the edited profile while this page
            // still exists.
            MessagingCenter.Send(this, "AddProfile", profile);
            await Navigation.PopModalAsync();
        }
    }
}
