// The host's start (README's start command): parses the options, boots the app (HostApp.Boot, as MainActivity
// does) and runs the console commands read from standard input until 'quit' or its end. What the app itself writes
// to the console (Android's logcat) goes to <data>/logcat.txt.
using System;
using System.IO;

namespace SDF3Konfigurator.Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length > 0 && (args[0] == "-h" || args[0] == "--help"))
            {
                Console.WriteLine(HostOptions.Usage);
                return 0;
            }
            HostOptions options;
            try { options = HostOptions.Parse(args); }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message + "\n" + HostOptions.Usage);
                return 2;
            }
            Directory.CreateDirectory(options.DataDir);
            Console.SetOut(TextWriter.Synchronized(new StreamWriter(Path.Combine(options.DataDir, "logcat.txt")) { AutoFlush = true }));
            var host = HostApp.Boot(options);
            string line;
            while (!host.Quit && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) options.Out.WriteLine("> " + line);
                host.Execute(line);
            }
            return 0;
        }
    }
}
