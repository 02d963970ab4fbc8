/*
 * Calls the profile server over one shared HttpClient with a 10-second timeout: it lists profiles
 * by tag, posts one as JSON, and deletes one by id with a password. Every method catches all
 * exceptions and returns an empty collection or false, so callers cannot tell a network failure
 * from an empty result or a refusal. The static url is read on each call and must end with '/',
 * because the paths are appended to it directly.
 */
using Newtonsoft.Json;
using SDF3Konfigurator.Models;
using System;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace SDF3Konfigurator
{
    // The maker's profile server: GET profiles?tag=, POST profiles, DELETE profiles/{id}?password=
    public class ApiClient
    {
        // Addresses of the maker's profile server and update storage; the host points them at its stand-in.
        public static string url = "https://updates.example/";
        public static string storageUrl = "https://updates.example/upd_storage/";

        readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public async Task<ObservableCollection<Profile>> GetProfilesAsync(string tag)
        {
            try
            {
                // A null tag is sent as an empty one.
                var json = await client.GetStringAsync(url + "profiles?tag=" + Uri.EscapeDataString(tag ?? ""));
                // A JSON body of null deserializes to null, hence the empty fallback.
                return JsonConvert.DeserializeObject<ObservableCollection<Profile>>(json) ?? new ObservableCollection<Profile>();
            }
            catch (Exception)
            {
                return new ObservableCollection<Profile>();
            }
        }

        public async Task<bool> SendProfileAsync(Profile profile)
        {
            try
            {
                var content = new StringContent(JsonConvert.SerializeObject(profile), Encoding.UTF8, "application/json");
                return (await client.PostAsync(url + "profiles", content)).IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<bool> DelProfile(Profile profile, string password)
        {
            try
            {
                return (await client.DeleteAsync(url + "profiles/" + profile.id + "?password=" + Uri.EscapeDataString(password ?? ""))).IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
