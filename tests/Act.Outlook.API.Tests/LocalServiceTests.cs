/*
 * Tests the add-in's local services, which keep state in the registry, in files or in memory
 * rather than on the server. These are settings, ignored senders, templates, the file cache, theme
 * detection, command and event routing, the install-path lookup and the debug log. Most tests
 * compare the container's instance with a freshly built one to show what is persisted and when.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Act.Outlook.API.Services;
using Act.Outlook.API.Services.CommandDispatching;
using Act.Outlook.API.Services.Integration;
using Act.Outlook.API.Services.Logging;
using Act.Outlook.API.Services.Templates;
using Microsoft.Win32;
using Xunit;

namespace Act.Outlook.API.Tests
{
    [Collection("api")]
    public class LocalServiceTests
    {
        public LocalServiceTests(ApiFixture api)
        {
        }

        [Fact]
        public void SettingsKeepDefaultsAndSavedValues()
        {
            var settings = ServiceContainer.Current.Get<ISettingsService>();
            // CallLinkFormat has a built-in default, while a missing key returns the default
            // passed in.
            Assert.Equal("tel:{0}", settings.Get("CallLinkFormat", ""));
            Assert.Equal(5, settings.Get("Missing", 5));

            var saved = 0;
            settings.SettingsChanged += (s, e) => saved++;
            // Set changes only memory: a new instance still reads 0 until SaveSettings persists
            // the values and raises SettingsChanged once.
            settings.Set("PageSize", 25);
            // A null value is not kept, so after reloading the passed default "none" comes back.
            settings.Set("Signature", (string)null);
            Assert.Equal(0, new SettingsService().Get("PageSize", 0));
            settings.SaveSettings();
            Assert.Equal(1, saved);
            var reloaded = new SettingsService();
            Assert.Equal(25, reloaded.Get("PageSize", 0));
            Assert.Equal("none", reloaded.Get("Signature", "none"));
        }

        [Fact]
        public void IgnoredSendersAreKeptIgnoringCase()
        {
            var ignored = ServiceContainer.Current.Get<IIgnoredEmailService>();
            // Addresses are compared ignoring case and stored right away, as a new instance
            // already sees them; a null address is never ignored.
            ignored.Ignore("Spam@Junk.com");
            Assert.True(ignored.IsIgnored("spam@junk.COM"));
            Assert.True(new IgnoredEmailService().IsIgnored("spam@junk.com"));
            Assert.False(ignored.IsIgnored(null));

            // Unignore is stored right away too, so a new instance also stops ignoring the
            // address.
            ignored.Unignore("SPAM@junk.com");
            Assert.False(ignored.IsIgnored("spam@junk.com"));
            Assert.False(new IgnoredEmailService().IsIgnored("spam@junk.com"));
        }

        [Fact]
        public void TemplatesAreSavedListedAndRead()
        {
            var templates = ServiceContainer.Current.Get<ITemplateService>();
            templates.Save(new TemplateDescription { Id = "t1", Name = "Welcome", Description = "First" }, "<p>Hello</p>");
            // Saving the same id again replaces the first template instead of adding a second one.
            templates.Save(new TemplateDescription { Id = "t1", Name = "Welcome back", Description = "Second" }, "<p>Hi again</p>");

            Assert.True(templates.HasTemplates());
            var listed = Assert.Single(new TemplateService().GetTemplates());
            Assert.Equal("Welcome back", listed.Name);
            // GetTemplates returns separate objects, so renaming one does not change what the
            // service lists next.
            listed.Name = "Changed";
            Assert.Equal("Welcome back", templates.GetTemplates().Single().Name);
            Assert.Equal("<p>Hi again</p>", templates.GetTemplateBody("t1"));
            // A missing template id gives an empty body, not null.
            Assert.Equal(string.Empty, templates.GetTemplateBody("t2"));

            // A save through another instance shows up in the container's instance on its next
            // listing.
            new TemplateService().Save(new TemplateDescription { Id = "t2", Name = "Follow up", Description = "After a start" }, "<p>Any news?</p>");
            Assert.Equal(new[] { "t1", "t2" }, templates.GetTemplates().Select(t => t.Id));
        }

        [Fact]
        public void TheFileCacheKeepsItemsOnDiskUntilTheyExpireOrAreRemoved()
        {
            // Items are written to disk, so a second CacheService reads what the first one set.
            var cache = new CacheService(ServiceContainer.Logger);
            cache.Set("Words", new List<string> { "alpha", "beta" });

            var read = new CacheService(ServiceContainer.Logger).Get<List<string>>("Words");
            Assert.True(read.Exists);
            Assert.Equal(new[] { "alpha", "beta" }, read.Item);
            Assert.False(read.IsExpired(60));
            // The parameterless IsExpired treats an item set 61 minutes back as expired, while
            // IsExpired(60) on a fresh item does not.
            read.CachedDateTime = DateTime.Now.AddMinutes(-61);
            Assert.True(read.IsExpired());

            cache.Remove("Words");
            Assert.False(cache.Get<List<string>>("Words").Exists);
            // Remove also deletes the item's file in the root folder.
            Assert.False(File.Exists(Path.Combine(PathProvider.RootFolder(), "Words_cached.xml")));
        }

        [Fact]
        public void TheThemeFollowsTheOfficeRegistryValue()
        {
            // Spelled as ThemeService spells it: Mono's registry keeps one view per spelling.
            const string common = @"SOFTWARE\\Microsoft\\Office\\16.0\\Common";
            // A UI Theme value of 4 gives Black, and RefreshTheme raises ThemeChanged even when
            // the theme stays the same.
            using (var key = Registry.CurrentUser.CreateSubKey(common))
                key.SetValue("UI Theme", 4);
            using (var theme = new ThemeService())
            {
                Assert.Equal(Themes.Black, theme.CurrentTheme);
                ThemeChangedEventArgs raised = null;
                theme.ThemeChanged += (s, e) => raised = e;
                theme.RefreshTheme();
                Assert.Equal(Themes.Black, raised.PriorTheme);
                Assert.Equal(Themes.Black, raised.CurrentTheme);
            }
            // With 6, the theme follows the app light-mode setting, which is read again on every
            // CurrentTheme access: 0 gives Black and 1 gives White.
            using (var key = Registry.CurrentUser.CreateSubKey(common))
                key.SetValue("UI Theme", 6);
            using (var theme = new ThemeService())
            {
                LightMode(0);
                Assert.Equal(Themes.Black, theme.CurrentTheme);
                LightMode(1);
                Assert.Equal(Themes.White, theme.CurrentTheme);
            }

            // GetThemeName maps the value together with the light flag; only 6 depends on the flag
            // among the values checked here.
            Assert.Equal(Themes.DarkGray, Themes.GetThemeName(3, true));
            Assert.Equal(Themes.Black, Themes.GetThemeName(6, false));
            Assert.Equal(Themes.White, Themes.GetThemeName(6, true));
            Assert.Equal(Themes.Colorful, Themes.GetThemeName(7, false));
        }

        /// <summary>
        /// Writes the per-user value that decides whether apps use the light theme.
        /// </summary>
        private static void LightMode(int value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize"))
                key.SetValue("AppsUseLightTheme", value);
        }

        /// <summary>
        /// Records each call, marking calls that came through the async path.
        /// </summary>
        private class Command : ICommandDispatch
        {
            public List<string> Calls { get; } = new List<string>();
            public bool CanDispatchAsync { get; set; }
            public Task DispatchAsync(DispatchContext context)
            {
                Calls.Add("async " + context.ContextId);
                return Task.CompletedTask;
            }
            public void Dispatch(DispatchContext context) => Calls.Add(context.ContextId);
        }

        [Fact]
        public async Task CommandsAndEventsReachTheirHandlers()
        {
            var commands = ServiceContainer.Current.Get<ICoreCommandService>();
            string invoked = null;
            commands.OnInvokeCoreCommand += (s, e) => invoked = e.CommandName;
            // Handlers receive the command name in lower case.
            commands.InvokeCoreCommand(this, CoreCommands.QuickAttach);
            Assert.Equal("quickattach", invoked);

            var dispatcher = ServiceContainer.Current.Get<IDispatcherService>();
            var open = new Command { CanDispatchAsync = true };
            var print = new Command();
            // Dispatch uses the async path only for handlers that allow it. An unknown name is
            // ignored. DispatchAsync on a handler without async support throws. Registering a name
            // twice throws ArgumentException.
            dispatcher.RegisterDispatcher("open", open);
            dispatcher.RegisterDispatcher("print", print);
            await dispatcher.DispatchAsync("open", new DispatchContext { ContextId = "c1" });
            dispatcher.Dispatch("print", new DispatchContext { ContextId = "c2" });
            dispatcher.Dispatch("unknown", new DispatchContext());
            Assert.Equal(new[] { "async c1" }, open.Calls);
            Assert.Equal(new[] { "c2" }, print.Calls);
            Assert.False(dispatcher.CanDispatchAsync("print"));
            await Assert.ThrowsAsync<Exception>(() => dispatcher.DispatchAsync("print", new DispatchContext()));
            Assert.Throws<ArgumentException>(() => dispatcher.RegisterDispatcher("open", print));

            var events = ServiceContainer.Current.Get<IOutLookEventService>();
            OutlookEmailEventArgs selected = null;
            string[] contactIds = null;
            ItemAddedEventArgs added = null;
            events.OnEmailSelected += (s, e) => selected = e;
            events.OnContactSelected += (s, e) => contactIds = e.Ids;
            events.OnItemAdded += (s, e) => added = e;
            // No template is returned until a handler of OnGetEmailTemplateCreate supplies one.
            Assert.Null(events.GetActiveEmailTemplate());
            events.OnGetEmailTemplateCreate += (s, e) => e.EmailTemplate = "t1";

            // Even a null mail item raises OnEmailSelected and carries the ForceRefresh flag.
            events.SetActiveMailItem(null, true);
            events.RaiseSelectedContactChanged("c1");
            events.RaiseItemAdded(this, "Contact", "c9");
            Assert.True(selected.ForceRefresh);
            Assert.Equal(new[] { "c1" }, contactIds);
            Assert.Equal("c9", added.ItemId);
            Assert.Equal("t1", events.GetActiveEmailTemplate());
        }

        [Fact]
        public void TheSyncHelperIsFoundThroughTheInstallPath()
        {
            var folder = Path.Combine(Path.GetTempPath(), "ActInstall");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, @"Integration Services Patch for Act!\ISPA.EXE"), "");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Act\Install"))
                key.SetValue("InstallPath", folder);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ACT Premium for Web Outlook Integration"))
                key.SetValue("InstallPath", "/opt/web");

            // The Windows and Web provider types read different install keys; StartSync is only
            // checked for not throwing.
            Assert.Equal(folder, AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Windows));
            Assert.Equal("/opt/web", AddinISPAHelper.GetActInstallPath(AddinISPAHelper.ServiceProviderType.Web, true));
            new AddinISPAHelper(AddinISPAHelper.ServiceProviderType.Windows).StartSync(AddinISPAHelper.SyncRequestType.Outlook);
        }

        [Fact]
        public void TheLoggerWritesToADatedFileWhenDebugLogIsOn()
        {
            // The newest .log file is named by a 14-digit timestamp and already holds the token
            // line written during fixture setup.
            ServiceContainer.Logger.LogDebug("logger test line");
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ActOutlookAddIn");
            var log = new DirectoryInfo(folder).GetFiles("*.log").OrderBy(f => f.LastWriteTime).Last();
            Assert.Matches(@"^\d{14}\.log$", log.Name);
            // FileShare.ReadWrite allows reading while the logger may still hold the file open.
            using (var reader = new StreamReader(new FileStream(log.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                var text = reader.ReadToEnd();
                Assert.Contains("ActOutlookAddin * ActDatabase.RefreshTokenAsync(0) Token_Response_Status_Code_OK", text);
                Assert.Contains("logger test line", text);
            }
        }
    }
}
