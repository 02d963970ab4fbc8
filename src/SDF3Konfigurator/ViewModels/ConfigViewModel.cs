/*
 * Holds a profile's device settings as titled groups and turns them into text command packets for
 * a connected device. ExecuteLoadItemsCommand fetches a profile's items from ConfigDataStore and
 * sorts them by category into a fixed list of groups. Those groups fill Items for display, for
 * writing back through Save and for sending through SendCfgPacket. Pages trigger the device
 * commands with MessagingCenter messages wired up by Subscribe. Each packet is written by a
 * BinaryWriter using code page 1250 and handed to Globals.SendArray, and the read and send paths
 * then poll Globals.TryReadBt with blocking delays until replies stop. Globals.isExportMode and
 * Globals.profile are shared state that decide where SendCfgPacket takes its items from and
 * whether it waits for replies.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

using SDF3Konfigurator.Models;
using SDF3Konfigurator.Views;
using SDF3Konfigurator.Services;
using static SDF3Konfigurator.Services.ConfigDataStore;
using Acr.UserDialogs;
using System.Linq;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;

namespace SDF3Konfigurator.ViewModels
{
    /// <summary>
    /// View model whose Items collection is filled by the load command and read back by Save,
    /// GetItemByTypeID and the packet builders. The read and send methods block the calling thread
    /// while they wait for replies.
    /// </summary>
    public class ConfigViewModel : BaseViewModel
    {
        /// <summary>
        /// Groups in the fixed order built by ExecuteLoadItemsCommand. In normal mode SendCfgPacket
        /// replaces this instance with an empty collection, so code that still holds the old
        /// reference keeps the old groups.
        /// </summary>
        public ObservableCollection<ConfigItemGroup> Items { get; set; }
        /// <summary>
        /// Runs ExecuteLoadItemsCommand against the current Items. The lambda reads the Items
        /// property when it runs, so a collection swapped in by SendCfgPacket is the one that gets
        /// filled.
        /// </summary>
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Set to false when a load starts and to true only after all groups have been added. If a
        /// load is skipped because IsBusy is already set, it keeps its previous value.
        /// </summary>
        public bool Loaded = false;

        public ConfigViewModel()
        {
            Items = new ObservableCollection<ConfigItemGroup>();

            // The choice between the profile id and 0 is made once, here at construction. In the
            // first branch the id is read from Globals.profile each time the command runs, so it
            // follows a later change of profile.
            if (Globals.profile != null)
                LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(Globals.profile.id, Items));
            else
                LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand(0, Items));

        }

        /// <summary>
        /// Wires each page message to one packet method. Every Subscribe is preceded by an
        /// Unsubscribe with the same sender type and key, so calling this more than once leaves one
        /// handler per message instead of stacking duplicates. MessagingCenter matches on both the
        /// sender type and the key.
        /// </summary>
        public void Subscribe()
        {
            MessagingCenter.Unsubscribe<ExportProfilePage>(this, "SimpleExportCfgPacket");
            // Export shares the full send path. Whether packets are awaited depends on
            // Globals.isExportMode at send time, not on which message arrived.
            MessagingCenter.Subscribe<ExportProfilePage>(this, "SimpleExportCfgPacket", (sender) =>
            {
                ExportCfgPacket();
            });

            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleSendCfgPacket");
            // The simple page and the full config page both trigger the same SendCfgPacket. No
            // try/catch wraps either call, so its Send and Apply exceptions are not caught in this
            // handler.
            MessagingCenter.Subscribe<SimpleConfigPage>(this, "SimpleSendCfgPacket", (sender) =>
            {
                SendCfgPacket();
            });

            MessagingCenter.Unsubscribe<ConfigPage>(this, "SendCfgPacket");
            MessagingCenter.Subscribe<ConfigPage>(this, "SendCfgPacket", (sender) =>
            {
                SendCfgPacket();
            });

            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleReadCfgPacket");
            MessagingCenter.Subscribe<SimpleConfigPage>(this, "SimpleReadCfgPacket", (sender) =>
            {
                // Exceptions from the read are caught and dropped, so nothing reaches the page
                // that sent the message. That page gets no error signal from this handler.
                try { ReadAllCfgPacket(); }
                catch {; }
            });

            MessagingCenter.Unsubscribe<ConfigPage>(this, "ReadCfgPacket");
            // Same read as the simple page's message, keyed by a different sender type and message
            // name.
            MessagingCenter.Subscribe<ConfigPage>(this, "ReadCfgPacket", (sender) =>
            {
                try { ReadAllCfgPacket(); }
                catch {; }
            });

            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleSendRestartPacket");
            MessagingCenter.Subscribe<SimpleConfigPage>(this, "SimpleSendRestartPacket", (sender) =>
            {
                // The restart, clear and log messages each send one fixed command word and do not
                // wait for any reply.
                try { SendRestartPacket(); }
                catch {; }
            });

            MessagingCenter.Unsubscribe<FiscalOptionsPage>(this, "SimpleCfgClearPacket");
            // Registered with FiscalOptionsPage as the sender type, so this key sent from any
            // other page type is not delivered here.
            MessagingCenter.Subscribe<FiscalOptionsPage>(this, "SimpleCfgClearPacket", (sender) =>
            {
                try { SendClearCFG(); }
                catch {; }
            });

            MessagingCenter.Unsubscribe<LogPage>(this, "SendEnableLogPacket");
            // The enable and disable log messages both come from LogPage, and each maps to its own
            // single-word packet.
            MessagingCenter.Subscribe<LogPage>(this, "SendEnableLogPacket", (sender) =>
            {
                try { EnableLogPacket(); }
                catch {; }
            });

            MessagingCenter.Unsubscribe<LogPage>(this, "SendDisableLogPacket");
            MessagingCenter.Subscribe<LogPage>(this, "SendDisableLogPacket", (sender) =>
            {
                try { DisableLogPacket(); }
                catch {; }
            });
        }

        /// <summary>
        /// Mirror of Subscribe: removes each of the nine registrations by the same sender type and
        /// key, so this view model stops reacting to pages. A key added to Subscribe must be added
        /// here too, or its handler stays registered.
        /// </summary>
        public void Unsubscribe()
        {
            MessagingCenter.Unsubscribe<ExportProfilePage>(this, "SimpleExportCfgPacket");
            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleSendCfgPacket");
            MessagingCenter.Unsubscribe<ConfigPage>(this, "SendCfgPacket");
            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleReadCfgPacket");
            MessagingCenter.Unsubscribe<ConfigPage>(this, "ReadCfgPacket");
            MessagingCenter.Unsubscribe<SimpleConfigPage>(this, "SimpleSendRestartPacket");
            MessagingCenter.Unsubscribe<FiscalOptionsPage>(this, "SimpleCfgClearPacket");
            MessagingCenter.Unsubscribe<LogPage>(this, "SendEnableLogPacket");
            MessagingCenter.Unsubscribe<LogPage>(this, "SendDisableLogPacket");
        }

        /// <summary>
        /// Writes the command as raw code page 1250 bytes. The char[] overload adds no length
        /// prefix, so ToArray yields exactly the 9 bytes of ENABLELOG. The 100 passed to
        /// MemoryStream is only its starting capacity.
        /// </summary>
        public void EnableLogPacket()
        {
            var ms = new MemoryStream(100);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
            bw.Write("ENABLELOG".ToCharArray());
            // The second argument is false here, as for the other single-word commands and for
            // SendCfgPacket. The two read paths pass true.
            Globals.SendArray(ms.ToArray(), false);
        }

        /// <summary>
        /// Same framing as EnableLogPacket: the packet is the 10 bytes of DISABLELOG, with no
        /// separator or terminator.
        /// </summary>
        public void DisableLogPacket()
        {
            var ms = new MemoryStream(100);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
            bw.Write("DISABLELOG".ToCharArray());
            Globals.SendArray(ms.ToArray(), false);
        }

        /// <summary>
        /// REBOOT goes out as 6 raw bytes. The method returns as soon as SendArray returns and does
        /// not wait for the device.
        /// </summary>
        public void SendRestartPacket()
        {
            var ms = new MemoryStream(100);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
            bw.Write("REBOOT".ToCharArray());
            Globals.SendArray(ms.ToArray(), false);
        }

        /// <summary>
        /// Sends the 8 bytes of CFGCLEAR with the same framing. Nothing in the local Items is
        /// cleared.
        /// </summary>
        public void SendClearCFG()
        {

            var ms = new MemoryStream(100);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
            bw.Write("CFGCLEAR".ToCharArray());
            Globals.SendArray(ms.ToArray(), false);
        }

        /// <summary>
        /// Asks for the current value of every item in Items by packing one GET request per item
        /// into a single buffer and sending it in one call. With no groups loaded the buffer stays
        /// empty, and an empty array is still sent.
        /// </summary>
        public void ReadCfgPacket()
        {

            // 10000 is the starting capacity only. The stream grows if the items need more room.
            var ms = new MemoryStream(10000);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));

            foreach (ConfigItemGroup group in Items)
            {
                // A null title is sent as an empty field, so the separators still line up.
                String grouptitle = (group.Title != null) ? group.Title : "";
                foreach (ConfigItem item in group)
                {
                    // Each request is GET, byte 28, the group title, byte 28, the item name, byte
                    // 28. For two items A and B in group WLAN the buffer holds 2 × (3+1+4+1+1+1) =
                    // 22 bytes. Group titles are sent as written, so renaming a group in
                    // ExecuteLoadItemsCommand changes what the device receives.
                    bw.Write("GET".ToCharArray());
                    // The byte overload writes exactly one byte. Write(string) would add a length
                    // prefix.
                    bw.Write((byte)28);
                    bw.Write(grouptitle.ToCharArray());
                    bw.Write((byte)28);
                    bw.Write(item.name.ToCharArray());
                    bw.Write((byte)28);
                }

            }
            Globals.ClearBtCounters();
            // Passes true as the second argument, as ReadAllCfgPacket does.
            Globals.SendArray(ms.ToArray(), true);

            // Blocks for a fixed 2 s, then reads in 100 ms steps for as long as TryReadBt returns
            // a positive count; the first zero or negative result ends the wait. Example: results
            // 4, 2, 0 mean three calls and two extra 100 ms pauses after the first 2 s.
            System.Threading.Tasks.Task.Delay(2000).Wait();

            while (Globals.TryReadBt() > 0)
            {
                System.Threading.Tasks.Task.Delay(100).Wait();
            }

        }
        /// <summary>
        /// Requests every value in a single fixed packet instead of one GET per item. Both read
        /// messages in Subscribe call this method.
        /// </summary>
        public void ReadAllCfgPacket()
        {

            var ms = new MemoryStream(100);
            var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
            bw.Write("GETALL".ToCharArray());
            bw.Write((byte)28);
            // Write("") uses the string overload, which writes a one-byte length prefix of 0 and
            // no characters. The packet is therefore GETALL, 28, 0, 28, 0, 28: 6 + 5 = 11 bytes.
            // Changing these to char arrays would drop the 0 bytes and change the packet.
            bw.Write("");
            bw.Write((byte)28);
            bw.Write("");
            bw.Write((byte)28);
            // Counters are reset just before the send, as in ReadCfgPacket. SendCfgPacket does not
            // reset them.
            Globals.ClearBtCounters();
            Globals.SendArray(ms.ToArray(), true);

            // The first wait here is 1 s, shorter than the 2 s in ReadCfgPacket. After it, reading
            // repeats every 100 ms while TryReadBt keeps returning a positive count.
            System.Threading.Tasks.Task.Delay(1000).Wait();

            while (Globals.TryReadBt() > 0)
            {
                System.Threading.Tasks.Task.Delay(100).Wait();
            }

        }
        
        /// <summary>
        /// Export goes through SendCfgPacket unchanged. With Globals.isExportMode set, that method
        /// sends the current Items and skips every wait for a reply.
        /// </summary>
        public void ExportCfgPacket()
        {
            SendCfgPacket();
        }

        /// <summary>
        /// Sends each setting as its own SET packet and then an APPLY, and in normal mode waits for
        /// the device between steps. In export mode the items come from the loaded Items; otherwise
        /// they come from a fresh load of Globals.profile from the store; with neither, nothing is
        /// sent. Throws when a SET cannot be sent, or when no reply to APPLY arrives within ten
        /// polls.
        /// </summary>
        public void SendCfgPacket()
        {

            // Typed as Collection so it can hold either the ObservableCollection Items or a
            // private collection the UI never sees.
            Collection<ConfigItemGroup> customItems;
            try
            {
                // Globals.isExportMode is read again for every item and before each wait, so
                // changing it during a send changes the behaviour partway through.
                if (Globals.isExportMode == true)
                    customItems = Items;
                else if (Globals.profile != null)
                {
                    customItems = new Collection<ConfigItemGroup>();
                    // Blocks until the load finishes. If another load holds IsBusy,
                    // ExecuteLoadItemsCommand returns at once, customItems stays empty, and only
                    // the APPLY packet and its wait follow.
                    ExecuteLoadItemsCommand(Globals.profile.id, customItems).Wait();
                }
                else
                    return;

                if (customItems == null)
                    return;
                
                foreach (ConfigItemGroup group in customItems)
                {
                    // Null titles become empty fields here too, so the packet layout is the same
                    // as in ReadCfgPacket.
                    String grouptitle = (group.Title != null) ? group.Title : "";
                    foreach (ConfigItem item in group)
                    {
                        // A new stream per item keeps each SET in its own SendArray call.
                        // ReadCfgPacket instead batches all its GETs into one buffer.
                        var ms = new MemoryStream(100);
                        var bw = new BinaryWriter(ms, Encoding.GetEncoding(1250));
                        // Layout is SET, 28, group title, 28, name, 28, value1, with no trailing
                        // separator. For group WLAN, name X and value 1 that is 3+1+4+1+1+1+1 = 12
                        // bytes. A null name or value1 becomes an empty field rather than an
                        // exception.
                        bw.Write("SET".ToCharArray());
                        bw.Write((byte)28);
                        bw.Write(grouptitle.ToCharArray());
                        bw.Write((byte)28);
                        bw.Write((item.name != null) ? item.name.ToCharArray() : "".ToCharArray());
                        bw.Write((byte)28);
                        bw.Write((item.value1 != null) ? item.value1.ToCharArray() : "".ToCharArray());

                        // A result of 0 from SendArray aborts the whole send with an exception
                        // before APPLY is sent. Packets already sent stay sent, and the finally
                        // block still runs.
                        if (Globals.SendArray(ms.ToArray(), false) == 0)
                            throw new Exception("Send BT error");

                        // In normal mode one read follows every SET, so replies are taken in step
                        // with the sends. In export mode no read is made.
                        if (Globals.isExportMode == false)
                            Globals.TryReadBt();
                    }

                }

                // Drains any remaining replies: waits 2 s, reads once, and repeats while the read
                // returns a positive count. Example: counts 3, 1, 0 cost three waits, 6 s in all.
                // Export mode leaves at once without waiting.
                while (true)
                {
                    if (Globals.isExportMode == true) break;
                    System.Threading.Tasks.Task.Delay(2000).Wait();
                    if (Globals.TryReadBt() <= 0)
                        break;
                }
                
                // APPLY is sent only after all SETs and the drain, as raw bytes with no separator.
                var applyStream = new MemoryStream(100);
                var applyWriter = new BinaryWriter(applyStream, Encoding.GetEncoding(1250));
                applyWriter.Write("APPLY".ToCharArray());
                Globals.SendArray(applyStream.ToArray(), false);

                // Waits for any reply to APPLY with up to ten polls one second apart. On the first
                // positive read it waits another 5 s and returns; if the tenth poll is still empty
                // it throws, after about 10 s. Example: a reply on poll 3 means 3 s of polling
                // plus 5 s, 8 s in all.
                if (Globals.isExportMode == false)
                    for (int tries = 1; ; tries++)
                    {
                        System.Threading.Tasks.Task.Delay(1000).Wait();
                        if (Globals.TryReadBt() > 0)
                        {
                            System.Threading.Tasks.Task.Delay(5000).Wait();
                            break;
                        }
                        // tries starts at 1, so this check after the tenth empty poll allows
                        // exactly ten polls.
                        if (tries == 10)
                            throw new Exception("Apply BT error");
                    }

            }
            finally { 
                // Runs on success, on early return and on exception alike. In normal mode Items
                // becomes a new empty collection, so the view loses its groups and Save or
                // GetItemByTypeID find nothing until the load command runs again. Export mode
                // keeps Items.
                if (Globals.isExportMode == false)
                    Items = new ObservableCollection<ConfigItemGroup>();
            }

        }

        /// <summary>
        /// Loads the items of profile id_profile and fills itemsCollection with groups by category.
        /// IsBusy keeps two loads from running at once: a second call while busy returns without
        /// touching itemsCollection or Loaded. Used both for Items and for SendCfgPacket's private
        /// collection.
        /// </summary>
        private async Task ExecuteLoadItemsCommand(int id_profile, Collection<ConfigItemGroup> itemsCollection)
        {
            // Title is refreshed only when it is already non-null and a profile is set. The text
            // uses the profile's name, not id_profile.
            if(Title != null && Globals.profile != null)
                Title = "Konfig. profilu: " + Globals.profile.name;
            if (IsBusy)
                return;
            
            IsBusy = true;

            Loaded = false;

            try
            {
                // Cleared before the fetch, and groups are added only after the sorting loop. If
                // fetching or sorting throws, the collection is therefore left empty.
                itemsCollection.Clear();
                // Items come back as a flat list. Each item's category field decides its group
                // below.
                var ItemsList = await ConfigDataStore.GetItemByProfileAsync(id_profile);

                // One group per category, created fresh on each load. Titles are both the display
                // text and the group field written into GET and SET packets.
                var ethernet = new ConfigItemGroup { Title = "ETHERNET" };
                var wlan = new ConfigItemGroup { Title = "WLAN" };
                var serialnr = new ConfigItemGroup { Title = "SERIALNR" };
                var modem = new ConfigItemGroup { Title = "MODEM" };
                var cd = new ConfigItemGroup { Title = "DETEKTOR MONET" };
                var impulse = new ConfigItemGroup { Title = "IMPULSY" };
                var impulse0 = new ConfigItemGroup { Title = "IMPULS PIN 0" };
                var impulse1 = new ConfigItemGroup { Title = "IMPULS PIN 1" };
                var impulse2 = new ConfigItemGroup { Title = "IMPULS PIN 2" };
                var impulse3 = new ConfigItemGroup { Title = "IMPULS PIN 3" };
                var impulse4 = new ConfigItemGroup { Title = "IMPULS PIN 4" };
                var impulse5 = new ConfigItemGroup { Title = "IMPULS PIN 5" };
                // impulse6 is titled IMPULS PIN 0 PORT 1 and collects CD_IMPULSE_PIN0Port1 items.
                // In the final order it comes right after impulse5.
                var impulse6 = new ConfigItemGroup { Title = "IMPULS PIN 0 PORT 1" };
                var cctalkGroup0 = new ConfigItemGroup { Title = "CCTALK 0" };
                var cctalkGroup1 = new ConfigItemGroup { Title = "CCTALK 1" };
                var cctalkGroup2 = new ConfigItemGroup { Title = "CCTALK 2" };
                var cctalkGroup0Pin0 = new ConfigItemGroup { Title = "CCTALK 0 PIN 0" };
                var cctalkGroup0Pin1 = new ConfigItemGroup { Title = "CCTALK 0 PIN 1" };
                var cctalkGroup0Pin2 = new ConfigItemGroup { Title = "CCTALK 0 PIN 2" };
                var cctalkGroup0Pin3 = new ConfigItemGroup { Title = "CCTALK 0 PIN 3" };
                var cctalkGroup0Pin4 = new ConfigItemGroup { Title = "CCTALK 0 PIN 4" };
                var cctalkGroup0Pin5 = new ConfigItemGroup { Title = "CCTALK 0 PIN 5" };
                var cctalkGroup0Pin6 = new ConfigItemGroup { Title = "CCTALK 0 PIN 6" };
                var cctalkGroup0Pin7 = new ConfigItemGroup { Title = "CCTALK 0 PIN 7" };
                var cctalkGroup0Pin8 = new ConfigItemGroup { Title = "CCTALK 0 PIN 8" };
                var cctalkGroup0Pin9 = new ConfigItemGroup { Title = "CCTALK 0 PIN 9" };
                var cctalkGroup0Pin10 = new ConfigItemGroup { Title = "CCTALK 0 PIN 10" };
                var cctalkGroup0Pin11 = new ConfigItemGroup { Title = "CCTALK 0 PIN 11" };
                var cctalkGroup0Pin12 = new ConfigItemGroup { Title = "CCTALK 0 PIN 12" };
                var cctalkGroup0Pin13 = new ConfigItemGroup { Title = "CCTALK 0 PIN 13" };
                var cctalkGroup0Pin14 = new ConfigItemGroup { Title = "CCTALK 0 PIN 14" };
                var cctalkGroup0Pin15 = new ConfigItemGroup { Title = "CCTALK 0 PIN 15" };
                var cctalkGroup1Pin0 = new ConfigItemGroup { Title = "CCTALK 1 PIN 0" };
                var cctalkGroup1Pin1 = new ConfigItemGroup { Title = "CCTALK 1 PIN 1" };
                var cctalkGroup1Pin2 = new ConfigItemGroup { Title = "CCTALK 1 PIN 2" };
                var cctalkGroup1Pin3 = new ConfigItemGroup { Title = "CCTALK 1 PIN 3" };
                var cctalkGroup1Pin4 = new ConfigItemGroup { Title = "CCTALK 1 PIN 4" };
                var cctalkGroup1Pin5 = new ConfigItemGroup { Title = "CCTALK 1 PIN 5" };
                var cctalkGroup1Pin6 = new ConfigItemGroup { Title = "CCTALK 1 PIN 6" };
                var cctalkGroup1Pin7 = new ConfigItemGroup { Title = "CCTALK 1 PIN 7" };
                var cctalkGroup1Pin8 = new ConfigItemGroup { Title = "CCTALK 1 PIN 8" };
                var cctalkGroup1Pin9 = new ConfigItemGroup { Title = "CCTALK 1 PIN 9" };
                var cctalkGroup1Pin10 = new ConfigItemGroup { Title = "CCTALK 1 PIN 10" };
                var cctalkGroup1Pin11 = new ConfigItemGroup { Title = "CCTALK 1 PIN 11" };
                var cctalkGroup1Pin12 = new ConfigItemGroup { Title = "CCTALK 1 PIN 12" };
                var cctalkGroup1Pin13 = new ConfigItemGroup { Title = "CCTALK 1 PIN 13" };
                var cctalkGroup1Pin14 = new ConfigItemGroup { Title = "CCTALK 1 PIN 14" };
                var cctalkGroup1Pin15 = new ConfigItemGroup { Title = "CCTALK 1 PIN 15" };
                var cctalkGroup2Pin0 = new ConfigItemGroup { Title = "CCTALK 2 PIN 0" };
                var cctalkGroup2Pin1 = new ConfigItemGroup { Title = "CCTALK 2 PIN 1" };
                var cctalkGroup2Pin2 = new ConfigItemGroup { Title = "CCTALK 2 PIN 2" };
                var cctalkGroup2Pin3 = new ConfigItemGroup { Title = "CCTALK 2 PIN 3" };
                var cctalkGroup2Pin4 = new ConfigItemGroup { Title = "CCTALK 2 PIN 4" };
                var cctalkGroup2Pin5 = new ConfigItemGroup { Title = "CCTALK 2 PIN 5" };
                var cctalkGroup2Pin6 = new ConfigItemGroup { Title = "CCTALK 2 PIN 6" };
                var cctalkGroup2Pin7 = new ConfigItemGroup { Title = "CCTALK 2 PIN 7" };
                var cctalkGroup2Pin8 = new ConfigItemGroup { Title = "CCTALK 2 PIN 8" };
                var cctalkGroup2Pin9 = new ConfigItemGroup { Title = "CCTALK 2 PIN 9" };
                var cctalkGroup2Pin10 = new ConfigItemGroup { Title = "CCTALK 2 PIN 10" };
                var cctalkGroup2Pin11 = new ConfigItemGroup { Title = "CCTALK 2 PIN 11" };
                var cctalkGroup2Pin12 = new ConfigItemGroup { Title = "CCTALK 2 PIN 12" };
                var cctalkGroup2Pin13 = new ConfigItemGroup { Title = "CCTALK 2 PIN 13" };
                var cctalkGroup2Pin14 = new ConfigItemGroup { Title = "CCTALK 2 PIN 14" };
                var cctalkGroup2Pin15 = new ConfigItemGroup { Title = "CCTALK 2 PI N15" };
                var mdbGroup0 = new ConfigItemGroup { Title = "MDB 0" };
                var mdbGroup1 = new ConfigItemGroup { Title = "MDB 1" };
                var mdbGroup2 = new ConfigItemGroup { Title = "MDB 2" };
                var mdbGroup0Pin0 = new ConfigItemGroup { Title = "MDB 0 PIN 0" };
                var mdbGroup0Pin1 = new ConfigItemGroup { Title = "MDB 0 PIN 1" };
                var mdbGroup0Pin2 = new ConfigItemGroup { Title = "MDB 0 PIN 2" };
                var mdbGroup0Pin3 = new ConfigItemGroup { Title = "MDB 0 PIN 3" };
                var mdbGroup0Pin4 = new ConfigItemGroup { Title = "MDB 0 PIN 4" };
                var mdbGroup0Pin5 = new ConfigItemGroup { Title = "MDB 0 PIN 5" };
                var mdbGroup0Pin6 = new ConfigItemGroup { Title = "MDB 0 PIN 6" };
                var mdbGroup0Pin7 = new ConfigItemGroup { Title = "MDB 0 PIN 7" };
                var mdbGroup0Pin8 = new ConfigItemGroup { Title = "MDB 0 PIN 8" };
                var mdbGroup0Pin9 = new ConfigItemGroup { Title = "MDB 0 PIN 9" };
                var mdbGroup0Pin10 = new ConfigItemGroup { Title = "MDB 0 PIN 10" };
                var mdbGroup0Pin11 = new ConfigItemGroup { Title = "MDB 0 PIN 11" };
                var mdbGroup0Pin12 = new ConfigItemGroup { Title = "MDB 0 PIN 12" };
                var mdbGroup0Pin13 = new ConfigItemGroup { Title = "MDB 0 PIN 13" };
                var mdbGroup0Pin14 = new ConfigItemGroup { Title = "MDB 0 PIN 14" };
                var mdbGroup0Pin15 = new ConfigItemGroup { Title = "MDB 0 PIN 15" };
                var mdbGroup1Pin0 = new ConfigItemGroup { Title = "MDB 1 PIN 0" };
                var mdbGroup1Pin1 = new ConfigItemGroup { Title = "MDB 1 PIN 1" };
                var mdbGroup1Pin2 = new ConfigItemGroup { Title = "MDB 1 PIN 2" };
                var mdbGroup1Pin3 = new ConfigItemGroup { Title = "MDB 1 PIN 3" };
                var mdbGroup1Pin4 = new ConfigItemGroup { Title = "MDB 1 PIN 4" };
                var mdbGroup1Pin5 = new ConfigItemGroup { Title = "MDB 1 PIN 5" };
                var mdbGroup1Pin6 = new ConfigItemGroup { Title = "MDB 1 PIN 6" };
                var mdbGroup1Pin7 = new ConfigItemGroup { Title = "MDB 1 PIN 7" };
                var mdbGroup1Pin8 = new ConfigItemGroup { Title = "MDB 1 PIN 8" };
                var mdbGroup1Pin9 = new ConfigItemGroup { Title = "MDB 1 PIN 9" };
                var mdbGroup1Pin10 = new ConfigItemGroup { Title = "MDB 1 PIN 10" };
                var mdbGroup1Pin11 = new ConfigItemGroup { Title = "MDB 1 PIN 11" };
                var mdbGroup1Pin12 = new ConfigItemGroup { Title = "MDB 1 PIN 12" };
                var mdbGroup1Pin13 = new ConfigItemGroup { Title = "MDB 1 PIN 13" };
                var mdbGroup1Pin14 = new ConfigItemGroup { Title = "MDB 1 PIN 14" };
                var mdbGroup1Pin15 = new ConfigItemGroup { Title = "MDB 1 PIN 15" };
                var mdbGroup2Pin0 = new ConfigItemGroup { Title = "MDB 2 PIN 0" };
                var mdbGroup2Pin1 = new ConfigItemGroup { Title = "MDB 2 PIN 1" };
                var mdbGroup2Pin2 = new ConfigItemGroup { Title = "MDB 2 PIN 2" };
                var mdbGroup2Pin3 = new ConfigItemGroup { Title = "MDB 2 PIN 3" };
                var mdbGroup2Pin4 = new ConfigItemGroup { Title = "MDB 2 PIN 4" };
                var mdbGroup2Pin5 = new ConfigItemGroup { Title = "MDB 2 PIN 5" };
                var mdbGroup2Pin6 = new ConfigItemGroup { Title = "MDB 2 PIN 6" };
                var mdbGroup2Pin7 = new ConfigItemGroup { Title = "MDB 2 PIN 7" };
                var mdbGroup2Pin8 = new ConfigItemGroup { Title = "MDB 2 PIN 8" };
                var mdbGroup2Pin9 = new ConfigItemGroup { Title = "MDB 2 PIN 9" };
                var mdbGroup2Pin10 = new ConfigItemGroup { Title = "MDB 2 PIN 10" };
                var mdbGroup2Pin11 = new ConfigItemGroup { Title = "MDB 2 PIN 11" };
                var mdbGroup2Pin12 = new ConfigItemGroup { Title = "MDB 2 PIN 12" };
                var mdbGroup2Pin13 = new ConfigItemGroup { Title = "MDB 2 PIN 13" };
                var mdbGroup2Pin14 = new ConfigItemGroup { Title = "MDB 2 PIN 14" };
                var mdbGroup2Pin15 = new ConfigItemGroup { Title = "MDB 2 PIN 15" };
                var options = new ConfigItemGroup { Title = "OPCJE FISKALNE" };
                var comm = new ConfigItemGroup { Title = "ALL" };
                var proxy = new ConfigItemGroup { Title = "PROXY" };
                var impulse0port2 = new ConfigItemGroup { Title = "IMPULS PIN 0 PORT 2" };
                var binary = new ConfigItemGroup { Title = "BINARY" };
                var binary1 = new ConfigItemGroup { Title = "BIN PIN 1" };
                var binary2 = new ConfigItemGroup { Title = "BIN PIN 2" };
                var binary3 = new ConfigItemGroup { Title = "BIN PIN 3" };
                var binary4 = new ConfigItemGroup { Title = "BIN PIN 4" };
                var binary5 = new ConfigItemGroup { Title = "BIN PIN 5" };
                var binary6 = new ConfigItemGroup { Title = "BIN PIN 6" };
                var binarySlot = new ConfigItemGroup { Title = "BIN SLOT" };
                var aquarama = new ConfigItemGroup { Title = "AQUARAMA" };

                // Each item lands in at most one group. An item whose category has no case falls
                // to default and appears in no group, so it is not shown, not saved by Save and
                // not sent.
                foreach (ConfigItem g in ItemsList)
                {
                    // category is cast to ConfigCategory. A value outside the named cases is not
                    // rejected; it just takes the default branch.
                    switch((SDF3Konfigurator.Services.ConfigDataStore.ConfigCategory)g.category)
                    {
                        // Each case pairs one category with one group variable. Adding a category
                        // needs a group, a case here and an Add below, or its items are dropped.
                        case ConfigCategory.ETHERNET:
                            ethernet.Add(g);
                            break;
                        case ConfigCategory.WLAN:
                            wlan.Add(g);
                            break;
                        case ConfigCategory.MODEM:
                            modem.Add(g);
                            break;
                        case ConfigCategory.COINS_DETECTOR:
                            cd.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE:
                            impulse.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN0:
                            impulse0.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN1:
                            impulse1.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN2:
                            impulse2.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN3:
                            impulse3.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN4:
                            impulse4.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN5:
                            impulse5.Add(g);
                            break;
                        case ConfigCategory.CD_IMPULSE_PIN0Port1:
                            impulse6.Add(g);
                            break;
                        // The three ccTalk base categories each have their own group, ahead of the
                        // 48 per-pin groups (3 × 16 pins).
                        case ConfigCategory.CD_ccTalk_0:
                            cctalkGroup0.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1:
                            cctalkGroup1.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2:
                            cctalkGroup2.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN0:
                            cctalkGroup0Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN1:
                            cctalkGroup0Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN2:
                            cctalkGroup0Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN3:
                            cctalkGroup0Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN4:
                            cctalkGroup0Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN5:
                            cctalkGroup0Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN6:
                            cctalkGroup0Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN7:
                            cctalkGroup0Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN8:
                            cctalkGroup0Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN9:
                            cctalkGroup0Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN10:
                            cctalkGroup0Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN11:
                            cctalkGroup0Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN12:
                            cctalkGroup0Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN13:
                            cctalkGroup0Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN14:
                            cctalkGroup0Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_0_PIN15:
                            cctalkGroup0Pin15.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN0:
                            cctalkGroup1Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN1:
                            cctalkGroup1Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN2:
                            cctalkGroup1Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN3:
                            cctalkGroup1Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN4:
                            cctalkGroup1Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN5:
                            cctalkGroup1Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN6:
                            cctalkGroup1Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN7:
                            cctalkGroup1Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN8:
                            cctalkGroup1Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN9:
                            cctalkGroup1Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN10:
                            cctalkGroup1Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN11:
                            cctalkGroup1Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN12:
                            cctalkGroup1Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN13:
                            cctalkGroup1Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN14:
                            cctalkGroup1Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_1_PIN15:
                            cctalkGroup1Pin15.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN0:
                            cctalkGroup2Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN1:
                            cctalkGroup2Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN2:
                            cctalkGroup2Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN3:
                            cctalkGroup2Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN4:
                            cctalkGroup2Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN5:
                            cctalkGroup2Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN6:
                            cctalkGroup2Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN7:
                            cctalkGroup2Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN8:
                            cctalkGroup2Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN9:
                            cctalkGroup2Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN10:
                            cctalkGroup2Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN11:
                            cctalkGroup2Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN12:
                            cctalkGroup2Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN13:
                            cctalkGroup2Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN14:
                            cctalkGroup2Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_ccTalk_2_PIN15:
                            cctalkGroup2Pin15.Add(g);
                            break;
                        // MDB follows the same pattern as ccTalk: three base groups, then 16 pin
                        // groups for each of the three.
                        case ConfigCategory.CD_MDB_0:
                            mdbGroup0.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1:
                            mdbGroup1.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2:
                            mdbGroup2.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN0:
                            mdbGroup0Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN1:
                            mdbGroup0Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN2:
                            mdbGroup0Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN3:
                            mdbGroup0Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN4:
                            mdbGroup0Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN5:
                            mdbGroup0Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN6:
                            mdbGroup0Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN7:
                            mdbGroup0Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN8:
                            mdbGroup0Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN9:
                            mdbGroup0Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN10:
                            mdbGroup0Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN11:
                            mdbGroup0Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN12:
                            mdbGroup0Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN13:
                            mdbGroup0Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN14:
                            mdbGroup0Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_0_PIN15:
                            mdbGroup0Pin15.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN0:
                            mdbGroup1Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN1:
                            mdbGroup1Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN2:
                            mdbGroup1Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN3:
                            mdbGroup1Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN4:
                            mdbGroup1Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN5:
                            mdbGroup1Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN6:
                            mdbGroup1Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN7:
                            mdbGroup1Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN8:
                            mdbGroup1Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN9:
                            mdbGroup1Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN10:
                            mdbGroup1Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN11:
                            mdbGroup1Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN12:
                            mdbGroup1Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN13:
                            mdbGroup1Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN14:
                            mdbGroup1Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_1_PIN15:
                            mdbGroup1Pin15.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN0:
                            mdbGroup2Pin0.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN1:
                            mdbGroup2Pin1.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN2:
                            mdbGroup2Pin2.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN3:
                            mdbGroup2Pin3.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN4:
                            mdbGroup2Pin4.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN5:
                            mdbGroup2Pin5.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN6:
                            mdbGroup2Pin6.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN7:
                            mdbGroup2Pin7.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN8:
                            mdbGroup2Pin8.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN9:
                            mdbGroup2Pin9.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN10:
                            mdbGroup2Pin10.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN11:
                            mdbGroup2Pin11.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN12:
                            mdbGroup2Pin12.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN13:
                            mdbGroup2Pin13.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN14:
                            mdbGroup2Pin14.Add(g);
                            break;
                        case ConfigCategory.CD_MDB_2_PIN15:
                            mdbGroup2Pin15.Add(g);
                            break;
                        case ConfigCategory.FISCAL_OPTIONS:
                            options.Add(g);
                            break;
                        case ConfigCategory.COMMUNITATION_OPTIONS:
                            comm.Add(g);
                            break;
                        case ConfigCategory.PROXY_OPTIONS:
                            proxy.Add(g);
                            break;
                        // CD_IMPULSE_PIN0Port2 is matched here among the later categories, and its
                        // group is placed after PROXY in the final order, not next to the other
                        // impulse groups.
                        case ConfigCategory.CD_IMPULSE_PIN0Port2:
                            impulse0port2.Add(g);
                            break;
                        case ConfigCategory.CD_BINARY:
                            binary.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN1:
                            binary1.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN2:
                            binary2.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN3:
                            binary3.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN4:
                            binary4.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN5:
                            binary5.Add(g);
                            break;
                        case ConfigCategory.CD_B_2_PIN6:
                            binary6.Add(g);
                            break;
                        case ConfigCategory.AQUARAMA:
                            aquarama.Add(g);
                            break;
                        // Unmatched categories are skipped without any error.
                        default:
                            break;
                    }
                }

                // 127 groups are added in this fixed order, each one even if empty. This is the
                // display order, the order in which SendCfgPacket sends SET packets, and the order
                // GetItemByTypeID searches. Empty groups produce no packets.
                itemsCollection.Add(ethernet);
                itemsCollection.Add(wlan);
                itemsCollection.Add(serialnr);
                itemsCollection.Add(modem);
                itemsCollection.Add(cd);
                itemsCollection.Add(impulse);
                itemsCollection.Add(impulse0);
                itemsCollection.Add(impulse1);
                itemsCollection.Add(impulse2);
                itemsCollection.Add(impulse3);
                itemsCollection.Add(impulse4);
                itemsCollection.Add(impulse5);
                itemsCollection.Add(impulse6);
                itemsCollection.Add(cctalkGroup0);
                itemsCollection.Add(cctalkGroup1);
                itemsCollection.Add(cctalkGroup2);
                itemsCollection.Add(cctalkGroup0Pin0);
                itemsCollection.Add(cctalkGroup0Pin1);
                itemsCollection.Add(cctalkGroup0Pin2);
                itemsCollection.Add(cctalkGroup0Pin3);
                itemsCollection.Add(cctalkGroup0Pin4);
                itemsCollection.Add(cctalkGroup0Pin5);
                itemsCollection.Add(cctalkGroup0Pin6);
                itemsCollection.Add(cctalkGroup0Pin7);
                itemsCollection.Add(cctalkGroup0Pin8);
                itemsCollection.Add(cctalkGroup0Pin9);
                itemsCollection.Add(cctalkGroup0Pin10);
                itemsCollection.Add(cctalkGroup0Pin11);
                itemsCollection.Add(cctalkGroup0Pin12);
                itemsCollection.Add(cctalkGroup0Pin13);
                itemsCollection.Add(cctalkGroup0Pin14);
                itemsCollection.Add(cctalkGroup0Pin15);
                itemsCollection.Add(cctalkGroup1Pin0);
                itemsCollection.Add(cctalkGroup1Pin1);
                itemsCollection.Add(cctalkGroup1Pin2);
                itemsCollection.Add(cctalkGroup1Pin3);
                itemsCollection.Add(cctalkGroup1Pin4);
                itemsCollection.Add(cctalkGroup1Pin5);
                itemsCollection.Add(cctalkGroup1Pin6);
                itemsCollection.Add(cctalkGroup1Pin7);
                itemsCollection.Add(cctalkGroup1Pin8);
                itemsCollection.Add(cctalkGroup1Pin9);
                itemsCollection.Add(cctalkGroup1Pin10);
                itemsCollection.Add(cctalkGroup1Pin11);
                itemsCollection.Add(cctalkGroup1Pin12);
                itemsCollection.Add(cctalkGroup1Pin13);
                itemsCollection.Add(cctalkGroup1Pin14);
                itemsCollection.Add(cctalkGroup1Pin15);
                itemsCollection.Add(cctalkGroup2Pin0);
                itemsCollection.Add(cctalkGroup2Pin1);
                itemsCollection.Add(cctalkGroup2Pin2);
                itemsCollection.Add(cctalkGroup2Pin3);
                itemsCollection.Add(cctalkGroup2Pin4);
                itemsCollection.Add(cctalkGroup2Pin5);
                itemsCollection.Add(cctalkGroup2Pin6);
                itemsCollection.Add(cctalkGroup2Pin7);
                itemsCollection.Add(cctalkGroup2Pin8);
                itemsCollection.Add(cctalkGroup2Pin9);
                itemsCollection.Add(cctalkGroup2Pin10);
                itemsCollection.Add(cctalkGroup2Pin11);
                itemsCollection.Add(cctalkGroup2Pin12);
                itemsCollection.Add(cctalkGroup2Pin13);
                itemsCollection.Add(cctalkGroup2Pin14);
                itemsCollection.Add(cctalkGroup2Pin15);
                itemsCollection.Add(mdbGroup0);
                itemsCollection.Add(mdbGroup1);
                itemsCollection.Add(mdbGroup2);
                itemsCollection.Add(mdbGroup0Pin0);
                itemsCollection.Add(mdbGroup0Pin1);
                itemsCollection.Add(mdbGroup0Pin2);
                itemsCollection.Add(mdbGroup0Pin3);
                itemsCollection.Add(mdbGroup0Pin4);
                itemsCollection.Add(mdbGroup0Pin5);
                itemsCollection.Add(mdbGroup0Pin6);
                itemsCollection.Add(mdbGroup0Pin7);
                itemsCollection.Add(mdbGroup0Pin8);
                itemsCollection.Add(mdbGroup0Pin9);
                itemsCollection.Add(mdbGroup0Pin10);
                itemsCollection.Add(mdbGroup0Pin11);
                itemsCollection.Add(mdbGroup0Pin12);
                itemsCollection.Add(mdbGroup0Pin13);
                itemsCollection.Add(mdbGroup0Pin14);
                itemsCollection.Add(mdbGroup0Pin15);
                itemsCollection.Add(mdbGroup1Pin0);
                itemsCollection.Add(mdbGroup1Pin1);
                itemsCollection.Add(mdbGroup1Pin2);
                itemsCollection.Add(mdbGroup1Pin3);
                itemsCollection.Add(mdbGroup1Pin4);
                itemsCollection.Add(mdbGroup1Pin5);
                itemsCollection.Add(mdbGroup1Pin6);
                itemsCollection.Add(mdbGroup1Pin7);
                itemsCollection.Add(mdbGroup1Pin8);
                itemsCollection.Add(mdbGroup1Pin9);
                itemsCollection.Add(mdbGroup1Pin10);
                itemsCollection.Add(mdbGroup1Pin11);
                itemsCollection.Add(mdbGroup1Pin12);
                itemsCollection.Add(mdbGroup1Pin13);
                itemsCollection.Add(mdbGroup1Pin14);
                itemsCollection.Add(mdbGroup1Pin15);
                itemsCollection.Add(mdbGroup2Pin0);
                itemsCollection.Add(mdbGroup2Pin1);
                itemsCollection.Add(mdbGroup2Pin2);
                itemsCollection.Add(mdbGroup2Pin3);
                itemsCollection.Add(mdbGroup2Pin4);
                itemsCollection.Add(mdbGroup2Pin5);
                itemsCollection.Add(mdbGroup2Pin6);
                itemsCollection.Add(mdbGroup2Pin7);
                itemsCollection.Add(mdbGroup2Pin8);
                itemsCollection.Add(mdbGroup2Pin9);
                itemsCollection.Add(mdbGroup2Pin10);
                itemsCollection.Add(mdbGroup2Pin11);
                itemsCollection.Add(mdbGroup2Pin12);
                itemsCollection.Add(mdbGroup2Pin13);
                itemsCollection.Add(mdbGroup2Pin14);
                itemsCollection.Add(mdbGroup2Pin15);
                // Fiscal options, ALL, PROXY and the binary groups close the list, with AQUARAMA
                // last.
                itemsCollection.Add(options);
                itemsCollection.Add(comm);
                itemsCollection.Add(proxy);
                itemsCollection.Add(impulse0port2);
                itemsCollection.Add(binary);
                itemsCollection.Add(binary1);
                itemsCollection.Add(binary2);
                itemsCollection.Add(binary3);
                itemsCollection.Add(binary4);
                itemsCollection.Add(binary5);
                itemsCollection.Add(binary6);
                itemsCollection.Add(aquarama);

                // Set only after every group has been added, so a true value means the collection
                // is complete.
                Loaded = true;
            }
            catch (Exception)
            {
                // Any exception from the store or from sorting ends the load without an error for
                // the caller. Loaded stays false and itemsCollection stays empty.
                return;
            }
            finally
            {
                // Cleared on every path that got past the busy check, so a failed load does not
                // block later ones.
                IsBusy = false;
            }
            return;
        }

        /// <summary>
        /// Writes every item back through ConfigDataStore.UpdateItemAsync one at a time, in group
        /// order. The first failing update stops the loop and its exception reaches the caller,
        /// while earlier updates stay written. With an empty Items, for example right after
        /// SendCfgPacket in normal mode, nothing is written.
        /// </summary>
        public async Task Save()
        {
            foreach (ConfigItemGroup group in Items)
                foreach (ConfigItem item in group)
                    await ConfigDataStore.UpdateItemAsync(item);
        }

        /// <summary>
        /// Linear search over all groups in load order. Returns the first item whose type equals
        /// id, or null if none matches or nothing is loaded. If two items share a type, the one in
        /// the earlier group wins.
        /// </summary>
        public SDF3Konfigurator.Models.ConfigItem GetItemByTypeID(int id)
        {
            foreach(ConfigItemGroup itemsGroup in Items)
            {
                foreach(ConfigItem item in itemsGroup)
                {
                    if(item.type == id)
                        return item;
                }
            }
            return null;
        }
    }
}
