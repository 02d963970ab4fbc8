// Stands for the maker's server (https://updates.example/): the profile server behind the app's ApiClient
// (GET profiles?tag=, POST profiles, DELETE profiles/{id}?password=) and the update storage the About page
// reads (upd_storage/). Plain HTTP on 127.0.0.1, on a free port of its own; the profiles it receives are kept
// in <data>/profiles.json, the storage's files are those of <data>/upd_storage/.
#nullable enable
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SDF3Konfigurator.Models;

namespace SDF3Konfigurator.Host
{
    public class ProfileServer
    {
        readonly string dataDir, file;
        readonly HttpListener listener = new HttpListener();
        public string Url { get; private set; } = "";

        public ProfileServer(string dataDir)
        {
            this.dataDir = dataDir;
            file = Path.Combine(dataDir, "profiles.json");
        }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var c = await listener.GetContextAsync();
                    try { Handle(c.Request, c.Response); }
                    catch (Exception) { c.Response.StatusCode = 500; }
                    c.Response.Close();
                }
            });
        }

        void Handle(HttpListenerRequest q, HttpListenerResponse r)
        {
            string path = Uri.UnescapeDataString(q.Url!.AbsolutePath), method = q.HttpMethod;
            var list = File.Exists(file) ? JsonConvert.DeserializeObject<List<Profile>>(File.ReadAllText(file))! : new List<Profile>();
            object? answer = null;
            r.StatusCode = 404;
            if (method == "GET" && path.StartsWith("/upd_storage/"))
            {
                var f = Path.Combine(dataDir, "upd_storage", Path.GetFileName(path));
                if (File.Exists(f)) answer = File.ReadAllBytes(f);
            }
            else if (method == "GET" && path == "/profiles")
                answer = list.Where(p => string.Equals(p.tag, q.QueryString["tag"], StringComparison.OrdinalIgnoreCase)).ToList();
            else if (method == "POST" && path == "/profiles")
            {
                var p = JsonConvert.DeserializeObject<Profile>(new StreamReader(q.InputStream).ReadToEnd())!;
                p.id = list.Select(x => x.id).DefaultIfEmpty().Max() + 1;
                list.Add(p);
                answer = p;
            }
            else if (method == "DELETE" && list.Find(x => path == "/profiles/" + x.id) is Profile d)
            {
                // A locked profile goes only with the password that opens it.
                if (d.isEncrypted && AesHelper.DecryptConfig(d.configuration, q.QueryString["password"] ?? "") == null) r.StatusCode = 403;
                else answer = list.Remove(d);
            }
            if (answer == null) return;
            if (method != "GET") File.WriteAllText(file, JsonConvert.SerializeObject(list, Formatting.Indented));
            var body = answer as byte[] ?? System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer));
            r.StatusCode = 200;
            r.ContentLength64 = body.Length;
            r.OutputStream.Write(body);
        }
    }
}
