// Stands for Acr.UserDialogs: prompts, confirms and alerts go to the stand-in's user (Xamarin.Forms.StandIn.User)
// and complete when the user answers.
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace Acr.UserDialogs
{
    public enum InputType { Default }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null, string placeholder = "", InputType inputType = InputType.Default);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new Dialogs();

        /// <summary>
        /// Does nothing here; on Android, Acr.UserDialogs needs this call before Instance works.
        /// </summary>
        public static void Init(object activity) { }

        class Dialogs : IUserDialogs
        {
            public async Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder, InputType inputType)
            {
                // Ignores placeholder and inputType, which Acr.UserDialogs applies to the text
                // box.
                var text = await User.Ask("prompt", title, message, okText ?? "OK", cancelText ?? "Cancel");
                return new PromptResult { Ok = text != null, Text = text ?? "" };
            }

            public async Task<bool> ConfirmAsync(string message, string title, string okText, string cancelText)
            {
                okText = okText ?? "OK";
                return await User.Ask("confirm", title, message, okText, cancelText ?? "Cancel") == okText;
            }

            public Task AlertAsync(string message, string title, string okText) => User.Ask("alert", title, message, okText ?? "OK");
        }
    }
}
