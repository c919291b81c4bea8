/*
 * Wires the three services to the fake runtime and fake API, and checks typed storage, where
 * settings come from, expiry, events and the local-address test. xUnit builds a fresh instance per
 * test, so js.Store and api.Asked start empty each time.
 */
using AmiLite;
using MaliceLite;
using wMalice_Code;
using Xunit;

namespace tests
{
    public class ServiceTests
    {
        readonly FakeJSRuntime js = new();
        readonly FakeApi api = new();
        readonly LocalStorageService storage;
        readonly wMaliceMemoryService memory;
        readonly wMaliceMemoryService_User users;

        public ServiceTests()
        {
            storage = new LocalStorageService(js);
            memory = new wMaliceMemoryService(storage, api);
            users = new wMaliceMemoryService_User(storage);
            // Init sets the storage key the user service uses; these tests expect its entry under
            // "user".
            users.Init("user");
        }

        /// <summary>
        /// Negative hours put EndDate in the past, which is how the tests make expired entries.
        /// </summary>
        static APIJson Settings(string db, bool isDebug, double hours)
            => new APIJson { SelectedDB = db, IsDebug = isDebug, EndDate = DateTime.Now.AddHours(hours) };

        [Fact]
        public async Task LocalStorageStoresReadsAndRemovesTypedValues()
        {
            await storage.SetItem("k", Settings("db1", false, 1));
            Assert.Equal("db1", (await storage.GetItem<APIJson>("k")).SelectedDB);
            await storage.RemoveItem("k");
            Assert.Empty(js.Store);
            Assert.Null(await storage.GetItem<APIJson>("k"));
        }

        [Fact]
        public async Task SettingsComeFromServerThenFromStorageAfterClear()
        {
            // With nothing stored, the service is expected to ask the server with an empty name
            // and keep the answer under "API".
            Assert.Equal("", (await memory.ApiParamsGetAsync()).SelectedDB);
            Assert.Equal("", api.Asked);
            Assert.True(js.Store.ContainsKey("API"));
            // Resetting Asked shows whether the next read reaches the server; after Clear the
            // settings must still come back without it.
            api.Asked = null;
            await memory.Clear();
            Assert.NotNull(await memory.ApiParamsGetAsync());
            Assert.Null(api.Asked);
        }

        [Theory]
        [InlineData(true, "db2")]
        [InlineData(false, "")]
        public async Task ExpiredSettingsAskServerForDebugDatabaseOnly(bool isDebug, string asked)
        {
            // Settings expired an hour ago: the refetch asks for db2 only when IsDebug is set,
            // else for the empty name, and the new settings replace the stored ones with a future
            // EndDate.
            await storage.SetItem("API", Settings("db2", isDebug, -1));
            await memory.ApiParamsGetAsync();
            Assert.Equal(asked, api.Asked);
            var stored = await storage.GetItem<APIJson>("API");
            Assert.Equal(asked, stored.SelectedDB);
            Assert.True(stored.EndDate > DateTime.Now);
        }

        [Fact]
        public async Task WithoutServerNothingValidGivesNull()
        {
            await storage.SetItem("API", Settings("db2", false, -1));
            // With a null API client and only expired settings, the read must give null rather
            // than throw.
            Assert.Null(await new wMaliceMemoryService(storage, null).ApiParamsGetAsync());
        }

        [Theory]
        [InlineData(1, false, "db1")]
        [InlineData(-1, true, "db1")]
        [InlineData(-1, false, "")]
        public async Task CurrentDbIsStoredDatabaseWhenValidOrDebug(double hours, bool isDebug, string expected)
        {
            // Valid settings give db1, expired debug settings still give db1, expired non-debug
            // settings give the empty string.
            await memory.ApiParamsSetAsync(Settings("db1", isDebug, hours));
            Assert.Equal(expected, await memory.ApiParamsGetCurrentDb());
        }

        [Fact]
        public async Task UserIsStoredUnderInitKeyAndClearRemovesIt()
        {
            await users.UserSetAsync(new ApiUser { Name = "ann", EndDate = DateTime.Now.AddHours(1) });
            // A second instance with the same key finds the user, so it is reachable through
            // storage under that key.
            var reloaded = new wMaliceMemoryService_User(storage);
            reloaded.Init("user");
            Assert.Equal("ann", (await reloaded.UserGetAsync()).Name);
            await reloaded.Clear();
            Assert.False(js.Store.ContainsKey("user"));
            Assert.Null(await reloaded.UserGetAsync());
        }

        [Fact]
        public async Task ExpiredUserIsNullAndRemoved()
        {
            // A user whose EndDate has passed reads as null, and the read also deletes the entry.
            await storage.SetItem("user", new ApiUser { Name = "ann", EndDate = DateTime.Now.AddHours(-1) });
            Assert.Null(await users.UserGetAsync());
            Assert.False(js.Store.ContainsKey("user"));
        }

        [Fact]
        public async Task UnreadableStoredEntryFailsTheReadWithoutBlockingLaterOnes()
        {
            // A lone brace is not valid JSON, so both reads throw; the WaitAsync limits then check
            // that later reads still finish within five seconds.
            js.Store["API"] = "{";
            js.Store["user"] = "{";
            await Assert.ThrowsAnyAsync<System.Text.Json.JsonException>(() => memory.ApiParamsGetAsync());
            await Assert.ThrowsAnyAsync<System.Text.Json.JsonException>(() => users.UserGetAsync());
            js.Store.Clear();
            Assert.NotNull(await memory.ApiParamsGetAsync().WaitAsync(TimeSpan.FromSeconds(5)));
            Assert.Null(await users.UserGetAsync().WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void EventsAreRaisedUntilCleared()
        {
            int refreshed = 0;
            LoginJson connected = null;
            memory.OnLayoutNeedRefresh += () => refreshed++;
            memory.OnConnect += login => connected = login;
            var login = new LoginJson();
            memory.LayoutRefresh();
            memory.Connect(login);
            Assert.Equal(1, refreshed);
            Assert.Same(login, connected);
            // After ClearEvents neither handler runs: the counter stays 1 and the first login
            // stays captured.
            memory.ClearEvents();
            memory.LayoutRefresh();
            memory.Connect(new LoginJson());
            Assert.Equal(1, refreshed);
            Assert.Same(login, connected);
        }

        [Theory]
        [InlineData("http://localhost:5080/", true)]
        [InlineData("https://other.test/", false)]
        public void Local127MatchesLocalAddresses(string baseUri, bool expected)
        {
            // Expected true for a localhost base address and false for another host.
            Assert.Equal(expected, wExt.Local127(new TestNav(baseUri)));
        }
    }
}
