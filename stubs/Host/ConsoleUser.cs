// Stands for the person at the phone, here the console: everything that pops up (alerts, action sheets,
// confirmations, prompts, toasts, opened links) is printed as it happens; 'answer TEXT' answers the newest
// dialog still open (a button's text, or the text entered; nothing: cancelled, as the back button would).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.StandIn;

namespace SDF3Konfigurator.Host
{
    class ConsoleUser : IUser
    {
        readonly TextWriter output;
        readonly List<(string Kind, string[] Buttons, TaskCompletionSource<string> Answer)> open = new List<(string, string[], TaskCompletionSource<string>)>();

        public ConsoleUser(TextWriter output) => this.output = output;

        public Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (open) open.Add((kind, buttons, tcs));
            output.WriteLine($"{kind}: {title}" + (message == null ? "" : " | " + message) + " " + string.Join(" ", buttons.Select(b => "[" + b + "]")));
            return tcs.Task;
        }

        public void Show(string kind, string text) => output.WriteLine($"{kind}: {text}");

        public void Answer(string text)
        {
            (string Kind, string[] Buttons, TaskCompletionSource<string> Answer) d;
            lock (open)
            {
                if (open.Count == 0) throw new InvalidOperationException("no dialog is open");
                d = open[open.Count - 1];
                if (text != null && d.Kind != "prompt")
                    text = d.Buttons.FirstOrDefault(b => Same(b, text)) ?? d.Buttons.FirstOrDefault(b => Same(b.Split('\t')[0], text))
                        ?? throw new InvalidOperationException("no button \"" + text + "\"");
                open.RemoveAt(open.Count - 1);
            }
            d.Answer.SetResult(text);
        }

        static bool Same(string a, string b) => string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
    }
}
