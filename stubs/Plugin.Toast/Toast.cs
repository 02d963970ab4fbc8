// Stands for Plugin.Toast (CrossToastPopUp): a toast goes to the stand-in's user (Xamarin.Forms.StandIn.User).
using Xamarin.Forms.StandIn;

namespace Plugin.Toast.Abstractions
{
    public enum ToastLength { Short, Long }

    public interface IToastPopUp
    {
        void ShowToastMessage(string message, ToastLength length = ToastLength.Short);
    }
}

namespace Plugin.Toast
{
    using Plugin.Toast.Abstractions;

    public static class CrossToastPopUp
    {
        public static IToastPopUp Current { get; } = new Toast();

        class Toast : IToastPopUp
        {
            /// <summary>
            /// Ignores length, which in the plugin sets how long the toast stays.
            /// </summary>
            public void ShowToastMessage(string message, ToastLength length = ToastLength.Short) => User.Show("toast", message);
        }
    }
}
