/*
 * Tests the program's repositories on the database behind TestServices, with a fresh set of
 * services per test that Dispose releases. Each test takes repositories from the services and
 * checks how their Sync methods merge incoming records with stored ones. The checks cover which
 * records are added, replaced, kept or removed, which locally set fields survive, and how often
 * OnCollectionUpdated fires. The settings tests check typed reads with defaults for missing names,
 * and one test reopens the same database path to check that values persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalmeRel.Libraries.Models.API;
using CalmeRel.Models;
using CalmeRel.Models.API;
using CalmeRel.Repositories;
using Xunit;

namespace CalmeRel.Tests
{
    public class StorageTests : IDisposable
    {
        private readonly TestServices _services = new TestServices();

        public void Dispose() => _services.Dispose();

        /// <summary>
        /// Each call builds a new object, so records passed to Sync carry no local state such as
        /// IsFavorited.
        /// </summary>
        private static OpenVPN.Server OpenVpnServer(long id) => new OpenVPN.Server
        {
            Id = id,
            ServiceId = 1,
            CountryCode = "NLD",
            UdpProfile = "client",
            TagIds = new List<long>(),
            Groups = new List<long> { 1 },
            CreatedAt = DateTime.UtcNow
        };

        [Fact]
        public void DefaultSettingsAreStoredOnceAndStoredValuesKept()
        {
            var settings = _services.Get<ILocalSettingRepository>();
            // A fresh database already holds a LastSyncDateTime setting, and it reads as 0.
            Assert.Equal(0L, settings.FindValueByName<long>("LastSyncDateTime"));

            var username = settings.FindByName<string>("Username");
            username.Value = "bob";
            settings.Update(username);
            // Disposing here releases the database so a second TestServices can open the same
            // DatabasePath.
            _services.Dispose();

            using var reopened = new TestServices(_services.DatabasePath);
            var reopenedSettings = reopened.Get<ILocalSettingRepository>();
            Assert.Equal("bob", reopenedSettings.FindValueByName("Username"));
            // The updated Username survives reopening. The count stays at 3, so opening the
            // database again did not insert the default settings a second time.
            Assert.Equal(3, reopenedSettings.All().Count());
        }

        [Fact]
        public void LocalSettingsAreReadAndWrittenByType()
        {
            var settings = _services.Get<ILocalSettingRepository>();

            // The long value round-trips unchanged through the typed write and read.
            settings.InsertOrUpdate("LastSyncDateTime", 636000000000000000L);
            settings.InsertOrUpdate("KillSwitchEnabled", true);
            Assert.Equal(636000000000000000L, settings.FindValueByName<long>("LastSyncDateTime"));
            Assert.True(settings.FindValueByName<bool>("KillSwitchEnabled"));
            // For a missing name, FindValueByName gives default(int), which is 0, while FindByName
            // gives null. A caller that must tell "absent" from zero has to use FindByName.
            Assert.Equal(0, settings.FindValueByName<int>("Missing"));
            Assert.Null(settings.FindByName<int>("Missing"));

            // A logout clears the sync time through the nullable form.
            var lastSync = settings.FindByName<long?>("LastSyncDateTime");
            // Storing null through the long? form makes the plain long read fall back to 0.
            lastSync.Value = null;
            settings.Update(lastSync);
            Assert.Null(settings.FindByName<long?>("LastSyncDateTime").Value);
            Assert.Equal(0L, settings.FindValueByName<long>("LastSyncDateTime"));
        }

        [Fact]
        public void ServerSyncRemovesDeletedServersAndKeepsLocalFavourites()
        {
            var servers = _services.Get<IServerRepository>();
            servers.Sync(OpenVpnServer(1), OpenVpnServer(2));
            var favourite = servers.FindById(1);
            // IsFavorited is set locally before the next sync, to check that the sync keeps it.
            favourite.IsFavorited = true;
            servers.Update(favourite);

            var updates = 0;
            servers.OnCollectionUpdated += () => updates++;
            var deleted = OpenVpnServer(2);
            deleted.DeletedAt = DateTime.UtcNow;
            var changed = OpenVpnServer(1);
            changed.DisplayName = "Amsterdam";
            // In this second sync, server 1 comes back changed, server 2 is marked deleted and
            // server 3 is new.
            servers.Sync(changed, deleted, OpenVpnServer(3));

            // The deleted server is removed outright rather than kept with DeletedAt set, and the
            // new server is added.
            Assert.Equal(new long?[] { 1, 3 }, servers.All().Select(s => s.Id).OrderBy(id => id));
            var kept = Assert.IsType<OpenVPN.Server>(servers.FindById(1));
            // The incoming copy of server 1 has IsFavorited false, yet the stored flag survives,
            // while DisplayName takes the incoming value.
            Assert.True(kept.IsFavorited);
            Assert.Equal("Amsterdam", kept.DisplayName);
            // One sync carrying three changes raises OnCollectionUpdated once.
            Assert.Equal(1, updates);

            // The queries ConnectionService runs on the stored servers.
            Assert.Equal(2, servers.Query().Where(s => s.ServiceId == 1).Where(s => s.DeletedAt == null).ToList().Count);
        }

        [Fact]
        public void ServerSyncTakesEveryProtocolListAndTheSorts()
        {
            var servers = _services.Get<IServerRepository>();
            // Entries from both the OpenVPN list and the Trojan list are stored, each as its own
            // server type.
            servers.Sync(new ServerListRootObject
            {
                OpenVPN = new List<IServer> { OpenVpnServer(1) },
                Trojan = new List<IServer> { new Trojan.Server { Id = 7, ServiceId = 7, Port = 443, Password = "secret", TagIds = new List<long>(), Groups = new List<long>() } },
            });

            // The sort 5 goes to server 7. Id 99 matches no stored server and adds nothing, so the
            // count stays at 2.
            servers.SyncSorts(new Dictionary<long, int> { [7] = 5, [99] = 1 });

            var trojan = Assert.IsType<Trojan.Server>(servers.FindById(7));
            Assert.Equal(443, trojan.Port);
            Assert.Equal(5, trojan.OrderIndex);
            Assert.Equal(2, servers.All().Count());
        }

        [Fact]
        public void TagSyncAddsNewTagsAndUpdatesOnlyChangedOnes()
        {
            var tags = _services.Get<ITagRepository>();
            tags.Sync(new List<Tag> { new Tag { Id = 1, KeyName = "p2p" }, new Tag { Id = 2, KeyName = "stream" } });

            tags.Sync(new List<Tag>
            {
                new Tag { Id = 1, KeyName = "torrent" },
                new Tag { Id = 2, KeyName = "streaming", UpdatedAt = DateTime.UtcNow },
                new Tag { Id = 3, KeyName = "gaming" },
            });

            // Tag 1, sent without UpdatedAt, keeps its stored name. Tag 2, sent with UpdatedAt,
            // takes the new name. Tag 3 is new and is added.
            Assert.Equal("p2p", tags.FindById(1).KeyName);
            Assert.Equal("streaming", tags.FindById(2).KeyName);
            Assert.Equal(3, tags.All().Count());
        }

        [Fact]
        public void MessageSyncOnlyAddsNewMessages()
        {
            var messages = _services.Get<IMessageRepository>();
            messages.Sync(new Message { Id = 1, Text = "Welcome" });
            var read = messages.FindById(1);
            read.IsRead = true;
            messages.Update(read);

            var updates = 0;
            messages.OnCollectionUpdated += () => updates++;
            // Message 1 is already stored, so its text and IsRead flag stay as they were. Messages
            // 2 and 3 are added.
            messages.Sync(new Message { Id = 1, Text = "Welcome again" }, new Message { Id = 2, Text = "News" }, new Message { Id = 3, Text = "More news" });

            Assert.True(messages.FindById(1).IsRead);
            Assert.Equal("Welcome", messages.FindById(1).Text);
            Assert.Equal(3, messages.All().Count());
            // The count of 2 matches the two new messages, not the single Sync call.
            Assert.Equal(2, updates);

            // A message that was never stored can't be deleted.
            Assert.False(messages.Delete(null));
        }

        [Fact]
        public void PlansAndLinksAreReplacedWholeWhileOneLinkIsUpserted()
        {
            var plans = _services.Get<IPlanRepository>();
            plans.Sync(new Plan { Id = 1, Name = "1 month" }, new Plan { Id = 2, Name = "3 months" });
            // Syncing plans replaces the whole set: plans 1 and 2 are gone after syncing only plan
            // 3.
            plans.Sync(new Plan { Id = 3, Name = "1 year" });
            Assert.Equal(new long?[] { 3 }, plans.All().Select(p => p.Id));
            var planUpdates = 0;
            plans.OnCollectionUpdated += () => planUpdates++;
            // AddRange with true as its second argument raises OnCollectionUpdated, counted once
            // here.
            plans.AddRange(new[] { new Plan { Id = 4, Name = "6 months" } }, true);
            Assert.Equal(1, planUpdates);

            var links = _services.Get<ILinkRepository>();
            links.Sync(new List<Link> { new Link { Id = 1, KeyName = "SpeedTestLink" }, new Link { Id = 2, KeyName = "DnsLeakLink" } });
            // Syncing a list of links replaces all of them and drops link 1. Syncing the single
            // link 4 afterwards adds it without removing link 2.
            links.Sync(new List<Link> { new Link { Id = 2, KeyName = "DnsLeakLink", Url = "https://example.com/dns" } });
            links.Sync(new Link { Id = 4, KeyName = "ForgotAccountLink", Name = "Forgot account" });

            Assert.Equal(new long?[] { 2, 4 }, links.All().Select(l => l.Id).OrderBy(id => id));
            Assert.Equal("Forgot account", links.FirstOrDefault(l => l.KeyName == "ForgotAccountLink").Name);
        }

        [Fact]
        public void UserAndSoftwareUpdateKeepOneRecord()
        {
            var users = _services.Get<IUserRepository>();
            users.Sync(new Account { UserID = 10, GroupName = "1m" });
            var expiry = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            users.Sync(new Account { UserID = 11, GroupName = "Test", GroupCategory = new GroupCategory { Id = 2, Name = "Test" }, ExpiryDate = expiry });
            var account = users.GetUserAccount();
            // The second account replaces the first. The store keeps one record whose Id is 1,
            // whatever the UserID (10, then 11).
            Assert.Single(users.All());
            Assert.Equal(1, account.Id);
            Assert.Equal(2, account.GroupCategory.Id);
            // Days left subtracts the stored expiry from the server's UTC time.
            Assert.Equal(DateTimeKind.Utc, account.ExpiryDate.Value.Kind);
            Assert.Equal(expiry, account.ExpiryDate.Value);

            var updates = _services.Get<ISoftwareUpdateRepository>();
            updates.Sync(new SoftwareUpdate { Version = new Version(1, 2, 3), MinSupportedVersion = new Version(1, 0, 0), Url = "https://example.com/setup.msi" });
            Assert.Equal(new Version(1, 2, 3), updates.GetSoftwareUpdate().Version);
            // Sync(null) clears the stored update instead of keeping the old one.
            updates.Sync(null);
            Assert.Null(updates.GetSoftwareUpdate());
        }

        [Fact]
        public void ServerSettingsAreReplacedWholeAndReadAsText()
        {
            var settings = _services.Get<IServerSettingRepository>();
            // Values are read back as text, so 5 reads as "5", and a null value stays null.
            settings.Sync(new List<Setting> { new Setting("PrimaryDns", "1.1.1.1"), new Setting("CiscoParam", null), new Setting("Port", 5) });
            // InsertOrUpdate replaces the value of an existing name and adds a name that is not
            // yet stored.
            settings.InsertOrUpdate("PrimaryDns", "9.9.9.9");
            settings.InsertOrUpdate("SecondaryDns", "8.8.8.8");

            Assert.Equal("9.9.9.9", settings.FindValueByName("PrimaryDns"));
            Assert.Equal("5", settings.FindValueByName("Port"));
            Assert.Null(settings.FindValueByName("CiscoParam"));
            Assert.Null(settings.FindValueByName("Missing"));

            // A second Sync replaces the whole set, so PrimaryDns, set earlier, is gone.
            settings.Sync(new List<Setting> { new Setting("LightThemeTime", "07:00") });
            Assert.Null(settings.FindValueByName("PrimaryDns"));
            Assert.Equal("07:00", settings.FindValueByName("LightThemeTime"));
        }
    }
}
