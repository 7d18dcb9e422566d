/*
 * Checks the container's non-search services against the test database: API key lookup, app
 * settings and their cache, the log folder and live log level, JWT verification, the links that
 * search results point to, and debug logging of service calls and SQL. Every test's Backend is
 * seeded with one API key for client "portal". Its credential is also the default secret Token
 * signs with.
 */
using BribeRix.Database.Command.BulkIndexTaskHistories;
using BribeRix.Models;
using BribeRix.Services;
using Jose;
using Newtonsoft.Json;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using Xunit;

namespace BribeRix.Tests
{
    /// <summary>
    /// API keys, settings, config, security, links and logging through the container.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        /// <summary>
        /// Credential of the seeded key. Tokens signed with any other secret are refused with
        /// IntegrityException.
        /// </summary>
        private static readonly Guid Credential = Guid.Parse("6f1c2b7e-93a4-4d0e-8c55-2f7a9d13b0e4");
        /// <summary>
        /// Built without WithPortal, so only the rows the tests insert are there besides the
        /// schema's own.
        /// </summary>
        private readonly Backend backend = new Backend();

        public ServiceTests()
        {
            // The only API key row, for client "portal", with the credential passed as a
            // parameter.
            backend.Database.Run("INSERT INTO APIKey (ID, ClientName, Credential, Reserved) VALUES (1, 'portal', @Credential, 0)", new SqlParameter("@Credential", Credential));
        }

        public void Dispose() => backend.Dispose();

        [Fact]
        public void ApiKeysAreFoundByClientAndByClientWithCredential()
        {
            var keys = backend.Get<IAPIKeyService>();

            // Lookup by client name alone returns the key with its credential.
            Assert.Equal(Credential, keys.FindAPIKeyByClientName("portal").Credential);
            Assert.Equal(1, keys.FindAPIKey("portal", Credential).ID);
            // The right client with a wrong credential gives null rather than an exception, and so
            // does an unknown client.
            Assert.Null(keys.FindAPIKey("portal", Guid.NewGuid()));
            Assert.Null(keys.FindAPIKeyByClientName("intruder"));
        }

        [Fact]
        public void FindAppSettingIsServedFromTheCacheTheSecondTime()
        {
            var settings = backend.Get<IAppSettingService>();

            // The first read loads the value and caches it.
            Assert.Equal("http://localhost/intranet", settings.FindAppSetting("IntranetRoot").Value);
            // Changes the row directly in SQL, bypassing the service.
            backend.Database.Run("UPDATE AppSetting SET Value = 'http://elsewhere' WHERE Name = 'IntranetRoot'");
            // A newly resolved service still returns the old value, so the cache outlives a single
            // service instance.
            Assert.Equal("http://localhost/intranet", backend.Get<IAppSettingService>().FindAppSetting("IntranetRoot").Value);
        }

        [Fact]
        public void ChangeAppSettingStoresAndReturnsTheSetting()
        {
            // Both the returned setting and the database row must carry the new value.
            var changed = backend.Get<IAppSettingService>().ChangeAppSetting(new AppSetting { Name = "Drive", Value = "D:" });

            Assert.Equal("D:", changed.Value);
            // Script.Rows is the DataTable of the last result set; its Rows collection is indexed
            // by row, then column.
            Assert.Equal("D:", backend.Database.Run("SELECT Value FROM AppSetting WHERE Name = 'Drive'").Rows.Rows[0][0]);
        }

        [Fact]
        public void FindLogLocationGivesTheConfiguredFolder()
        {
            // Cast to OkResult<string>, so any other result type makes the test fail with
            // InvalidCastException.
            var location = (OkResult<string>)backend.Get<IConfigService>().FindLogLocation();

            Assert.Equal("logs", location.Content);
        }

        [Fact]
        public void ChangeLogLevelStoresTheLevelAndSetsItLive()
        {
            var config = backend.Get<IConfigService>();
            var levelSwitch = backend.Get<LoggingLevelSwitch>();
            // Indexed by the stored number: 0 is Fatal through 5 Verbose, most severe first.
            var levels = new[] { LogEventLevel.Fatal, LogEventLevel.Error, LogEventLevel.Warning, LogEventLevel.Information, LogEventLevel.Debug, LogEventLevel.Verbose };

            // Each level from 0 to 5 must be accepted and applied at once to the shared
            // LoggingLevelSwitch.
            for (int level = 0; level <= 5; level++)
            {
                Assert.True(config.ChangeLogLevel(new AppSetting { Name = "LogLevel", Value = level.ToString() }));
                Assert.Equal(levels[level], levelSwitch.MinimumLevel);
            }
            // 9 lies outside 0 to 5. Its return value is not checked, but the live level drops
            // from Verbose to Warning while the raw "9" is still stored.
            config.ChangeLogLevel(new AppSetting { Name = "LogLevel", Value = "9" });

            Assert.Equal(LogEventLevel.Warning, levelSwitch.MinimumLevel);
            Assert.Equal("9", backend.Database.Run("SELECT Value FROM AppSetting WHERE Name = 'LogLevel'").Rows.Rows[0][0]);
        }

        private static string Token(object payload, string secret = null)
        {
            // Serializes the payload to JSON and signs it with HS256. The key is the UTF-8 bytes
            // of secret, or by default the seeded credential's upper-case string.
            return JWT.Encode(JsonConvert.SerializeObject(payload), Encoding.UTF8.GetBytes(secret ?? Credential.ToString().ToUpper()), JwsAlgorithm.HS256);
        }

        [Fact]
        public void AVerifiedTokenGivesAPrincipalWithRoleClientAndUser()
        {
            var security = backend.Get<ISecurityService>();
            // Role array, client name, user id, and an expiry one hour ahead in round-trip ("o")
            // format.
            var token = Token(new { role = new[] { "admin", "editor" }, client = "portal", id = 7, expire = DateTime.UtcNow.AddHours(1).ToString("o") });

            // PayloadFromJWTToken verifies and decodes the token, then PrincipleFromJWTPayload
            // turns the payload into claims; the cast expects a ClaimsPrincipal.
            var principal = (ClaimsPrincipal)security.PrincipleFromJWTPayload(security.PayloadFromJWTToken(token));

            // Each role becomes its own role claim in payload order, and id becomes the userid
            // claim as the string "7".
            Assert.Equal(new[] { "admin", "editor" }, principal.Claims.Where(c => c.Type == "role").Select(c => c.Value));
            Assert.Equal("portal", principal.FindFirst("client").Value);
            Assert.Equal("7", principal.FindFirst("userid").Value);
        }

        [Fact]
        public void TokensThatAreExpiredUnsignedOrOfNoKnownClientAreRefused()
        {
            var security = backend.Get<ISecurityService>();
            var later = DateTime.UtcNow.AddHours(1).ToString("o");

            // Assert.Throws wants the exact type, so these three must throw a plain Exception. The
            // cases are expired a minute ago, empty client, and a client with no API key.
            Assert.Throws<Exception>(() => security.PayloadFromJWTToken(Token(new { role = new[] { "admin" }, client = "portal", id = 7, expire = DateTime.UtcNow.AddMinutes(-1).ToString("o") })));
            Assert.Throws<Exception>(() => security.PayloadFromJWTToken(Token(new { role = new[] { "admin" }, client = "", id = 7, expire = later })));
            Assert.Throws<Exception>(() => security.PayloadFromJWTToken(Token(new { role = new[] { "admin" }, client = "intruder", id = 7, expire = later })));
            // Right claims but a different signing secret, which gives IntegrityException instead.
            Assert.Throws<IntegrityException>(() => security.PayloadFromJWTToken(Token(new { role = new[] { "admin" }, client = "portal", id = 7, expire = later }, Guid.NewGuid().ToString().ToUpper())));
        }

        [Fact]
        public void LinksAreBuiltFromTheIntranetRootAndTheRowsTheyLookUp()
        {
            // The link builders read parent ids such as BlogID, CategoryID and SubcategoryID from
            // the item's row, not from their arguments. Each item here has distinct ids so the
            // assertions can show that.
            backend.Database.Run(@"
                INSERT INTO Blogs (BlogID, Title, Display) VALUES (3, 'News', 1);
                INSERT INTO BlogPosts (PostID, BlogID, UserID, PostTitle, Created, Published, Pending) VALUES (11, 3, 1, 'Hello', '2020-01-01 10:00:00', '2020-01-01 10:00:00', 0);
                INSERT INTO CompanyStore (Id, CategoryID, SubcategoryID, ProductName, DateEntered, Post, DeletionFlag) VALUES (12, 4, 5, 'Mug', '2020-01-01 10:00:00', 'yes', 0);
                INSERT INTO Forum (ID, CategoryID, ThreadTitle, DateEntered, Post) VALUES (13, 6, 'Parking', '2020-01-01 10:00:00', 'yes');
                INSERT INTO TrainingCalendar (ID, CategoryID, Title, DateEntered, Post) VALUES (14, 7, 'First aid', '2020-01-01 10:00:00', 'yes');
                INSERT INTO TrainingCategories (CategoryID, Category) VALUES (7, 'Safety');
                INSERT INTO Form (FormID, FormTypeID, CategoryID, Title, Link, Deleted) VALUES (15, 5, 1, 'External', 'http://forms.example/15', 0), (16, 4, 1, 'Upload', '', 0), (17, 1, 1, 'Online', '', 0)");
            var links = backend.Get<ISearchResultLinkService>();
            var root = "http://localhost/intranet";

            Assert.Equal(root + "/Blogs/view.cfm?section=blogs&include=posts&MenuID=30&BlogID=3&PostID=11", links.BlogPostLink(30, 11));
            Assert.Equal(root + "/CompanyStore/view.cfm?MenuID=29&CategoryID=4&SubcategoryID=5&ID=12&template=item", links.CompanyStoreLink(29, 12));
            Assert.Equal(root + "/Forum/thread_display.cfm?menuid=16&id=13&CategoryID=6", links.ForumLink(16, 13));
            Assert.Equal(root + "/Training/view.cfm?menuid=10&CategoryID=7&ID=14&section=course_view", links.TrainingLink(10, 14));
            // A form with a stored external Link gets that address back as it is, without the
            // root.
            Assert.Equal("http://forms.example/15", links.FormLink(15));
            // FormTypeID 4 with an empty Link gives a file fetch address instead of the form
            // viewer.
            Assert.Equal(root + "/index.cfm/fileaccess/fetch?assetID=7&itemID=16", links.FormLink(16));
            // FormTypeID 1 opens the online form viewer.
            Assert.Equal(root + "/forms/viewform.cfm?formID=17", links.FormLink(17));
            // No employee or page rows are inserted; ids 5 and 8 go straight into the address.
            Assert.Equal(root + "/EmployeeDirectory/view_detail.cfm?ID=5", links.EmployeeLink(5));
            Assert.Equal(root + "/Site/view.cfm?pageID=8", links.PageLink(8));
        }

        [Fact]
        public void AppBuilderLinksFollowTheNameFieldsLinkType()
        {
            // Application 31's Name field has LinkType 1 and points at FIELD21, a column added
            // here. In FIELD21, item 1 stores link id 40 and item 2 an empty string; item 3 has a
            // file upload instead.
            backend.Database.Run(@"
                ALTER TABLE AppbuilderData ADD FIELD21 NVARCHAR(MAX);
                INSERT INTO Application (AppID, AppTypeID, FileLinkTarget, Template, Disabled) VALUES (31, 31, '_blank', 0, 0);
                INSERT INTO ApplicationType (AppTypeID, Link) VALUES (31, '../Apps/index.cfm');
                INSERT INTO Asset (AssetID, AssetTypeID, ParentSiteID, Title, SiteSearch) VALUES (31, 2, 1, 'Documents', 1);
                INSERT INTO AppbuilderFields (FieldID, MenuID, FieldTypeID, Label, LinkType, LinkFieldID, Deleted) VALUES (20, 31, 1, 'Name', 1, 21, 0);
                INSERT INTO AppbuilderLinks (LinkID, MenuID, ItemID, LinkAddress, LinkText) VALUES (40, 31, 1, 'http://vendor.example', 'Vendor');
                INSERT INTO AppBuilderFileUpload (FileUploadID, FileName, FileType) VALUES (50, 'guide.pdf', 'pdf');
                INSERT INTO AppbuilderData (ID, Title, Post, FIELD21) VALUES (1, 'Linked', 'yes', '40'), (2, 'Plain', 'yes', '');
                INSERT INTO AppbuilderData (ID, Title, Post, FileUploadID) VALUES (3, 'Guide', 'yes', 50)");
            var links = backend.Get<ISearchResultLinkService>();
            var root = "http://localhost/intranet";

            // A filled link field gives link 40's own LinkAddress, opened in the application's
            // FileLinkTarget.
            Assert.Equal("http://vendor.example", links.AppBuilderLink(31, 1));
            Assert.Equal("_blank", links.AppBuilderLinkTarget(31, 1));
            // An empty link field falls back to the detail view.
            Assert.Equal(root + "/Apps/detail_view.cfm?MenuID=31&ID=2", links.AppBuilderLink(31, 2));

            // Every field now has LinkType 2, so item 3's file upload decides its link.
            backend.Database.Run("UPDATE AppbuilderFields SET LinkType = 2");
            // The asset id is the application's, 31, and the item id is the row's.
            Assert.Equal(root + "/fileaccess/open?assetID=31&itemID=3", links.AppBuilderLink(31, 3));
            Assert.Equal("_blank", links.AppBuilderLinkTarget(31, 3));
        }

        [Fact]
        public void ServiceCallsAndSqlCommandsAreLoggedAtDebug()
        {
            // Level 4 is Debug, as the log level test shows, so the debug lines below get written.
            backend.Get<IConfigService>().ChangeLogLevel(new AppSetting { Name = "LogLevel", Value = "4" });
            backend.Get<IAPIKeyService>().FindAPIKeyByClientName("portal");
            // Run straight from the repository rather than through a service, and still logged
            // with its SQL.
            var history = new AddBulkIndexTaskHistory(backend.Get<BribeRix.Database.IRepository>(), 1, 16, 0, null, "no ETag", 1);
            Assert.True(history.execute());

            var log = Path.Combine("logs", "backend.log");
            string text;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                text = reader.ReadToEnd();

            // The service entry and its command's SQL are both logged, with the parameter value
            // 'portal' included.
            Assert.Contains("Begin: calling method FindAPIKeyByClientName", text);
            Assert.Contains("Executing: BribeRix.Database.Command.APIKeys.FindAPIKeyByClientName SQL:", text);
            Assert.Contains("'portal'", text);
            Assert.Contains("Executing: BribeRix.Database.Command.BulkIndexTaskHistories.AddBulkIndexTaskHistory SQL:", text);
        }
    }
}
