// The phone in a test: the host booted in-process on a data folder of its own, with a scripted user.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SDF3Konfigurator.Host;
using SDF3Konfigurator.Models;
using Xamarin.Forms.StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SDF3Konfigurator.Tests
{
    public sealed class Phone
    {
        public HostApp Host { get; }
        public ScriptedUser User { get; } = new ScriptedUser();
        /// <summary>
        /// Each Phone gets its own temporary folder, so every test starts with a new database and
        /// its own server files.
        /// </summary>
        public string Data { get; } = Path.Combine(Path.GetTempPath(), "sdf3-test-" + Guid.NewGuid().ToString("N"));

        public Phone(params string[] args)
        {
            // Globals are static and outlive a Phone, so they are cleared here along with the
            // Screen state; otherwise one test's profile, connection or received packets would
            // carry into the next.
            Globals.profile = null;
            Globals.currentBt = null;
            Globals.ClearPacketRecived();
            Xamarin.Forms.StandIn.Screen.Reset();
            // "--data" comes first and the test's own arguments follow it.
            var options = HostOptions.Parse(new[] { "--data", Data }.Concat(args).ToArray());
            options.User = User;
            // Host output is discarded; what a command prints is taken from Execute's return value
            // instead.
            options.Out = TextWriter.Null;
            Host = HostApp.Boot(options);
        }

        /// <summary>
        /// The first simulated device, the one the tests tap as "SDF3-0001".
        /// </summary>
        public Sdf3Device Device => Host.Devices[0];

        // Runs host commands one after another; returns what they printed.
        public string Do(params string[] commands) => string.Concat(commands.Select(Host.Execute));

        public string Screen => Host.Execute("show");

        // Connects to the first device and opens "Uproszczona konfiguracja" of the profile named.
        public void OpenProfile(string name = "Podstawowy") => Do("tap " + Device.Name, "tap " + name);

        /// <summary>
        /// .Result blocks until the asynchronous query completes.
        /// </summary>
        public List<Profile> Profiles() => Globals.dbConnection.Table<Profile>().ToListAsync().Result;

        public Dictionary<string, string> Config(string profile = "Podstawowy")
        {
            // Single throws unless exactly one profile has this name; ToDictionary also throws if
            // a name repeats within the profile.
            int id = Profiles().Single(p => p.name == profile).id;
            return Globals.dbConnection.Table<ConfigItem>().Where(c => c.id_profile == id).ToListAsync().Result
                .ToDictionary(c => c.name, c => c.value1);
        }
    }

    // Answers dialogs from its queue (a dialog with one button: that button); the rest stay open until Answer.
    public sealed class ScriptedUser : IUser
    {
        /// <summary>
        /// seen records every dialog and message and also serves as the one lock for answers and
        /// open.
        /// </summary>
        readonly List<string> seen = new List<string>();
        readonly Queue<string> answers = new Queue<string>();
        readonly List<TaskCompletionSource<string>> open = new List<TaskCompletionSource<string>>();

        /// <summary>
        /// Answers are used in the order queued by whichever dialogs come next, one-button alerts
        /// included; null can be queued as an answer.
        /// </summary>
        public void Will(params string[] texts) { lock (seen) foreach (var t in texts) answers.Enqueue(t); }

        public Task<string> Ask(string kind, string title, string message, params string[] buttons)
        {
            lock (seen)
            {
                seen.Add($"{kind}: {title} | {message} | {string.Join(" ", buttons)}");
                // A queued answer takes priority over the single-button default.
                if (answers.Count > 0) return Task.FromResult(answers.Dequeue());
                if (buttons.Length == 1) return Task.FromResult(buttons[0]);
                // RunContinuationsAsynchronously keeps the host's awaiting code from running on
                // the thread that completes the task.
                var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
                open.Add(tcs);
                return tcs.Task;
            }
        }

        public void Show(string kind, string text) { lock (seen) seen.Add($"{kind}: {text}"); }

        public string[] Seen { get { lock (seen) return seen.ToArray(); } }

        /// <summary>
        /// A substring match over records of the form "kind: title | message | buttons" or "kind:
        /// text".
        /// </summary>
        public bool Saw(string text) => Seen.Any(s => s.Contains(text));
    }
}
