/*
 * Serves the client application's session and bootstrap calls. It hands out the static UI
 * configuration, the signed-in user's menu structure, and dashboard, analytics and statistics
 * content. It also runs first-time store setup and the sign-in flows: password, token, one-time
 * code, recovery, password change and token refresh. The nested classes are the request and
 * response shapes these calls exchange. Shared state lives in Application.Current, EntityStore,
 * KeyIssuerStore and OTPStore rather than in the socket. Where two-factor is on, Signin only
 * issues a code, and the client must then call VerifyAccount to get tokens.
 */
using CsvHelper;
using CALRIBEX.LANVARO;
using CALRIBEX.LANVARO.Adapter;
using CALRIBEX.LANVARO.API;
using CALRIBEX.LANVARO.Config;
using CALRIBEX.LANVARO.EntityServices;
using CALRIBEX.LANVARO.EntityServices.MQL;
using CALRIBEX.LANVARO.Mapping;
using CALRIBEX.LANVARO.Model;
using CALRIBEX.LANVARO.Model.Summary;
using CALRIBEX.LANVARO.Module;
using CALRIBEX.LANVARO.Output;
using CALRIBEX.LANVARO.Security;
using CALRIBEX.LANVARO.Security.KeyIssuer;
using CALRIBEX.LANVARO.Security.Principal;
using CALRIBEX.LANVARO.Statistics;
using CALRIBEX.LANVARO.UI.Module;
using CALRIBEX.LANVARO.UI.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Threading;

namespace CALRIBEX.LANVARO.UI.API.Socket
{
    /// <summary>
    /// Public methods are the socket's callable operations and the nested types are their payloads;
    /// the instance holds no fields, so every call reads its context from Application.Current.
    /// </summary>
    public class ApplicationSocket
    {
        /// <summary>
        /// Plain token payload with OAuth-style field names; none of the methods shown fill or
        /// return it.
        /// </summary>
        public class Token
        {
            public string AccessToken { get; set; }
            public int ExpiresIn { get; set; }
            public string RefreshToken { get; set; }
            public string AuthorizationToken { get; set; }
            public string RedirectsUri { get; set; }
            public string TokenType { get; set; }
        }
        /// <summary>
        /// Result of every successful sign-in path; Expires is copied from GeneratedToken.Expires,
        /// and IsExpired comes from the user's own expiry check, not the token's.
        /// </summary>
        public class SigninResponse
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public Int32 Expires { get; set; }
            public bool IsExpired { get; set; }
        }
        /// <summary>
        /// Describes one configured web socket for the client, with its name and method names
        /// camel-cased by Load.
        /// </summary>
        public class ApiConfiguration
        {
            /// <summary>
            /// Methods starts as an empty list so Load can AddRange into it directly.
            /// </summary>
            public ApiConfiguration()
            {
                Methods = new List<string>();
            }
            public string Name { get; set; }
            public List<string> Methods { get; set; }
        }
        /// <summary>
        /// Branding data sent to the client: icon library name mapped to its resolved URL, plus the
        /// brand name.
        /// </summary>
        public class BrandingConfiguration
        {
            public BrandingConfiguration()
            {
                IconLibraries = new Dictionary<string, string>();
            }
            public Dictionary<string, string> IconLibraries { get; set; }
            public string Name { get; set; }
        }
        /// <summary>
        /// Wraps the MQL operator set; Load replaces it with a fresh instance.
        /// </summary>
        public class MQLConfiguration {
            public IEnumerable<MQLOperator> Operators { get; set; }
        }
        /// <summary>
        /// Bootstrap payload the client loads before sign-in, built in one pass by Load.
        /// </summary>
        public class ApplicationConfiguration
        {
            /// <summary>
            /// Collections are created up front so Load and AddValidationRequirement can add
            /// without null checks; Mql is not created here and stays null until Load assigns it.
            /// </summary>
            public ApplicationConfiguration()
            {
                Pages = new Dictionary<string, string>();
                StatisticWidgets = new List<StatisticsWidget>();
                DashboardWidgets = new Dictionary<string, string>();
                Apps = new Dictionary<string, string>();
                Settings = new Dictionary<string, Dictionary<string, object>>();
                Controls = new ControlConfiguration();
                PasswordRequirements = new List<Requirement>();
                HeaderLinks = new List<Link>();
                Models = new List<AssemblyInformation>();
                Resources = new Dictionary<string, Dictionary<string, string>>();
                Expression = new Dictionary<string, List<Requirement>>();
                Modules = new List<ModuleInformation>();
                Apis = new List<ApiConfiguration>();
                Branding = new BrandingConfiguration();
                Reporting = new MappingStoreSocket.ReportConfiguration();
            }
            public MappingStoreSocket.ReportConfiguration Reporting { get; set; }
            public BrandingConfiguration Branding { get; set; }
            public MQLConfiguration Mql { get; set; }
            public string Language { get; set; }
            public List<ApiConfiguration> Apis { get; set; }
            public IEnumerable<StatisticsWidget> StatisticWidgets { get; set; }
            public Dictionary<string, string> DashboardWidgets { get; set; }
            public Dictionary<string, string> Pages { get; set; }
            public Dictionary<string, string> Apps { get; set; }
            public bool IsConfigured { get; set; }
            public List<ModuleInformation> Modules { get; set; }
            public Dictionary<string, Dictionary<string, object>> Settings { get; set; }
            public List<AssemblyInformation> Models { get; set; }
            public List<Link> HeaderLinks { get; set; }
            public Dictionary<string, Dictionary<string, string>> Resources { get; set; }
            public ControlConfiguration Controls { get; set; }
            public List<Requirement> PasswordRequirements { get; set; }
            public Dictionary<string, List<Requirement>> Expression { get; set; }

            /// <summary>
            /// Builds the configuration from the web application module, the mapping and the
            /// security settings. It resolves LANVAROWebApplication with the required flag, then
            /// fills each section in turn. Keyed maps lower-case their keys, so lookups on the
            /// client side are case-insensitive by construction.
            /// </summary>
            public static ApplicationConfiguration Load()
            {
                LANVAROWebApplication application = Output.Application.Current.ResolveModule<LANVAROWebApplication>(true);
                ApplicationConfiguration response = new ApplicationConfiguration();
                // Only the two-letter language code is sent, lower-cased; for a UI culture of
                // en-US this yields "en".
                response.Language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
                response.IsConfigured = AdapterFactory.IsConfigured;
                foreach (PasswordRequirement expressionRequirement in Application.Current.Configuration.Security.PasswordRequirements)
                {
                    // Password rules with an empty or null RegEx are dropped, so the client only
                    // receives rules it can evaluate.
                    if (!string.IsNullOrEmpty(expressionRequirement.RegEx))
                    {
                        response.PasswordRequirements.Add(new Requirement(expressionRequirement.RegEx, expressionRequirement.Description));
                    }
                }
                response.DefaultPage = application.GetDefaultPageName();
                response.Version = Application.Version.ToString();
                response.ProductUrl = application.GetProductUrl();
                foreach (Mapping.Link menuLink in application.GetMenuLinks())
                {
                    response.HeaderLinks.Add(new Link(menuLink.Label, menuLink.Url));
                }
                response.Resources = application.GetResourceLibraries();
                response.Settings = Application.Current.Mapping.Settings.GetAllSettings();
                foreach (PageConfigurationItem page in application.GetPages())
                {
                    // Page names are lower-cased and the first entry wins, so pages "Home" and
                    // "home" yield a single "home" key pointing at the first page's ResourceUrl
                    // instead of an Add exception.
                    string key = page.Name.ToLower();
                    if (!response.Pages.ContainsKey(key))
                    {
                        response.Pages.Add(key, page.ResourceUrl);
                    }
                }
                StatisticsModule module = Application.Current.ResolveModule<StatisticsModule>();
                // Without a StatisticsModule the widget list stays the empty list from the
                // constructor rather than null.
                if (module != null)
                {
                    response.StatisticWidgets = module.GetStatisticWidgets();
                }
                foreach (ResourceItem widget in application.GetDashboardWidgets())
                {
                    // Same first-wins, lower-cased keying as for pages.
                    string key = widget.Name.ToLower();
                    if (!response.DashboardWidgets.ContainsKey(key))
                    {
                        response.DashboardWidgets.Add(key, widget.ResourceUrl);
                    }
                }
                foreach (AppConfigurationItem app in application.GetApplications())
                {
                    // Same first-wins, lower-cased keying as for pages.
                    string key = app.Name.ToLower();
                    if (!response.Apps.ContainsKey(key))
                    {
                        response.Apps.Add(key, app.ResourceUrl);
                    }
                }
                foreach (PrimaryTypeInputControlSetting primarySetting in application.PrimaryTypeInputControls)
                {
                    SimpleTypeInputControl primaryControl = new SimpleTypeInputControl();
                    // The primitive type is identified by its lower-cased type name, so a setting
                    // for System.String is sent as "string".
                    primaryControl.Type = primarySetting.Type.Name.ToLower();
                    primaryControl.Format = primarySetting.Format;
                    primaryControl.ResourceUrl = primarySetting.ResourceUrl;
                    response.Controls.PrimaryTypeInputControls.Add(primaryControl);
                }
                foreach (ComplexTypeInputControlSetting complexSetting in application.ComplexTypeInputControls)
                {
                    ComplexTypeInputControl complexControl = new ComplexTypeInputControl();
                    complexControl.Format = complexSetting.Format;
                    complexControl.ResourceUrl = complexSetting.ResourceUrl;
                    response.Controls.ComplexTypeInputControls.Add(complexControl);
                }
                // Model assembly information is appended after the constructor's empty list,
                // keeping whatever order the mapping returns.
                IEnumerable<AssemblyInformation> info = Application.Current.Mapping.Assembly.GetAssemblyInformation();
                response.Models.AddRange(info);

                // Registers the built-in "email" rule through AddValidationRequirement, so it sits
                // in Expression alongside any other named rules.
                response.AddValidationRequirement("email", "^[\\w-]+(\\.[\\w-]+)*@([a-z0-9-]+(\\.[a-z0-9-]+)*?\\.[a-z]{2,6}|(\\d{1,3}\\.){3}\\d{1,3})(:\\d{4})?$", "Invalid emailaddress");
                foreach (BrandingMapping.IconLibrary iconLibrary in Output.Application.Current.Mapping.Branding.GetIconLibraries())
                {
                    // Icon libraries are added without a key check, so two libraries with the same
                    // name make Dictionary.Add throw ArgumentException. Each URL goes through
                    // ResolveUrl before it is stored.
                    response.Branding.IconLibraries.Add(iconLibrary.Name, Output.Application.Current.ResolveUrl(iconLibrary.Url));
                }
                response.Mql = new MQLConfiguration();
                response.Mql.Operators = Output.Application.Current.Mapping.MQL.GetConfiguration();

                response.Branding.Name = Output.Application.Current.Mapping.Branding.Name;
                // Each active module is reported by its type's full name and its assembly's
                // version string, sorted by name so the list order does not depend on activation
                // order.
                var activeModules = Output.Application.Current.Mapping.Modules.ActiveModules.Select(i => new { Name = i.GetType().FullName, Version = System.Reflection.ReflectionHelper.GetVersionString(i.GetType().Assembly) }).OrderBy(i => i.Name);
                foreach (var activeModule in activeModules) {
                    ModuleInformation mi = new ModuleInformation();
                    mi.Name = activeModule.Name;
                    mi.Version = activeModule.Version;
                    response.Modules.Add(mi);
                }
                foreach(WebSocketConfigurationItem socket in Output.Application.Current.Mapping.API.Sockets) {
                    ApiConfiguration apiConfiguration = new ApiConfiguration();
                    // Socket and method names are camel-cased so the client sees the same casing
                    // for every API entry.
                    apiConfiguration.Name = socket.Name.ToCamelCase();
                    apiConfiguration.Methods.AddRange(socket.Methods.Select(i=>i.ToCamelCase()));
                    response.Apis.Add(apiConfiguration);
                }
                // The report date presets are fixed here; the client receives these thirteen
                // options in this order.
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Past7Days);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Past30Days);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Past90Days);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Past365Days);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.LastMonth);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Last12Months);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.LastYear);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.MonthToDate);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.YearToDate);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Q1);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Q2);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Q3);
                response.Reporting.DateSelection.Add(MappingStoreSocket.ReportPreDateSelection.Q4);
                return response;
            }

            /// <summary>
            /// Groups regexes per rule name. The first call for a name creates its list, and later
            /// calls append. Two calls with "email" therefore leave two Requirement entries under
            /// "email", both applied by the client.
            /// </summary>
            public void AddValidationRequirement(string name, string regex, string message)
            {
                if (!Expression.ContainsKey(name))
                {
                    Expression.Add(name, new List<Requirement>());
                }
                Expression[name].Add(new Requirement(regex, message));
            }

            /// <summary>
            /// ProductUrl, DefaultPage and Version are filled by Load from the application module
            /// and Application.Version.
            /// </summary>
            public String ProductUrl { get; set; }
            public String DefaultPage { get; set; }
            public String Version { get; set; }
        }
        /// <summary>
        /// Menu entry for one application; LoadNavigationStructure fills all fields except Path.
        /// </summary>
        public class App
        {
            public string Label { get; set; }
            public string Group { get; set; }
            public string Icon { get; set; }
            public string Name { get; set; }
            public string Path { get; set; }
        }
        /// <summary>
        /// Per-user payload returned by GetCurrentUser; Environments and Settings both hold
        /// Environment entries, split by whether the class is a module or a settings item.
        /// </summary>
        public class UserConfiguration
        {
            public UserConfiguration()
            {
                Environments = new List<Environment>();
                Settings = new List<Environment>();
                Apps = new List<App>();
            }
            public List<Environment> Environments { get; set; }
            public List<Environment> Settings { get; set; }
            public List<App> Apps { get; set; }
            public string Name { get; set; }
            public string ShortName { get; set; }
            public bool HasDashboard { get; set; }
            public bool HasSettings { get; set; }
            public bool HasAnalytics { get; set; }
            public string DefaultApp { get; set; }

            public string DefaultPath { get; set; }

            /// <summary>
            /// GetCurrentUser does not set Profile, so it stays null in that response.
            /// </summary>
            public Dictionary<string, ExpandoObject> Profile { get; set; }
        }
        /// <summary>
        /// Label/URL/icon triple used for header menu links; the overloads only differ in how many
        /// of the three are set.
        /// </summary>
        public class Link
        {
            public Link()
            {
            }
            public Link(string label)
            {
                this.Label = label;
            }

            public string Icon { get; set; }


            public Link(string label, string url)
            {
                this.Label = label;
                this.Url = url;
            }
            public Link(string label, string url, string icon)
            {
                this.Label = label;
                this.Url = url;
                this.Icon = icon;
            }
            public string Url { get; set; }
            public string Label { get; set; }
        }
        /// <summary>
        /// Pairs a regular expression with the message shown when input fails it; the two-argument
        /// constructor takes the regex first and the text second.
        /// </summary>
        public class Requirement
        {
            public Requirement()
            {
            }
            public Requirement(string regex, string text)
            {
                this.Text = text;
                this.Regex = regex;
            }
            public string Text { get; set; }
            public string Regex { get; set; }
        }
        /// <summary>
        /// Client control for a primitive type; Type holds the lower-cased type name set in Load.
        /// </summary>
        public class SimpleTypeInputControl
        {
            public string Type { get; set; }
            public string Format { get; set; }
            public string ResourceUrl { get; set; }

        }
        /// <summary>
        /// Client control for a complex type, matched by Format only since it carries no type name.
        /// </summary>
        public class ComplexTypeInputControl
        {
            public string Format { get; set; }
            public string ResourceUrl { get; set; }
        }
        /// <summary>
        /// Both lists start empty so Load can add controls without null checks.
        /// </summary>
        public class ControlConfiguration
        {
            public ControlConfiguration()
            {
                PrimaryTypeInputControls = new List<SimpleTypeInputControl>();
                ComplexTypeInputControls = new List<ComplexTypeInputControl>();
            }
            public List<SimpleTypeInputControl> PrimaryTypeInputControls { get; set; }
            public List<ComplexTypeInputControl> ComplexTypeInputControls { get; set; }
        }
        /// <summary>
        /// Result of GetAnalytics: a heading label plus the content of every matching analytics
        /// provider.
        /// </summary>
        public class AnalyticsResponse
        {
            public AnalyticsResponse()
            {
                Items = new List<StatisticsContent>();
            }
            public string Label { get; set; }
            public string BackUrl { get; set; }

            public List<StatisticsContent> Items { get; set; }
        }

        public class ModuleInformation
        {
            public string Name { get; set; }
            public string Version { get; set; }
        }
        /// <summary>
        /// Input for Configure. Its nested UserConfiguration hides the outer UserConfiguration
        /// inside this class, so User here is the setup variant with only username and mail
        /// address.
        /// </summary>
        public class SetupConfiguration
        {
            public StoreConfiguration Store { get; set; }
            public UserConfiguration User { get; set; }
            public class StoreConfiguration
            {
                public string Server { get; set; }
                public string Name { get; set; }
                public string Username { get; set; }
                public string Password { get; set; }

                /// <summary>
                /// Builds a key=value connection string from the four properties without escaping.
                /// For example, Server "srv", Name "main", Username "admin" and Password "x" give
                /// "server=srv;database=main;user id=admin;password=x". A value containing ';'
                /// would split into an extra pair.
                /// </summary>
                public string GetConnectionString()
                {
                    return string.Format("server={0};database={1};user id={2};password={3}", Server, Name, Username, Password);
                }
            }
            public class UserConfiguration
            {
                public string Username { get; set; }
                public string MailAddress { get; set; }
            }
        }
        /// <summary>
        /// Inside ApplicationSocket this nested type hides System.Environment, so every unqualified
        /// Environment in the class refers to this navigation entry.
        /// </summary>
        public class Environment
        {
            public string Filter { get; set; }
            public string Module { get; set; }
            public string SubModule { get; set; }
            public string ID { get; set; }
            public string Label { get; set; }
            public string Path { get; set; }
            public bool Disabled { get; set; }
            public string Tooltip { get; set; }
            public string Description { get; set; }
            public string Icon { get; set; }
        }

        /// <summary>
        /// Fills the user's Environments, Settings and Apps lists. It walks the model classes
        /// returned by GetModel(true) that are flagged as module or settings, then the menu-visible
        /// applications.
        /// </summary>
        private void LoadNavigationStructure(UserConfiguration response)
        {
            LANVAROWebApplication application = Output.Application.Current.ResolveModule<LANVAROWebApplication>(true);
            foreach (Mapping.Class navigationClass in Output.Application.Current.Mapping.Model.GetModel(true).Where(i => i.ModuleItem.IsModule || i.ModuleItem.IsSettings))
            {
                ContentPointer pointer = navigationClass.GetPointer();
                Environment env = new Environment();
                // A new GUID on every call means the same class gets a different ID in each
                // response, so IDs only identify entries within one payload.
                env.ID = Guid.NewGuid().ToString();
                env.Icon = navigationClass.Artwork;
                // Filter is the first sub-selection name the current user has for this class, or
                // null when there is none.
                env.Filter = Application.Current.User.GetSubSelections(pointer).Select(i => i.Name).FirstOrDefault();
                env.Path = navigationClass.Path.ToString();
                env.Module = navigationClass.ModuleItem.ModuleName;
                env.SubModule = navigationClass.ModuleItem.SubModuleName;
                env.Description = navigationClass.ModuleItem.Description;
                env.Tooltip = navigationClass.Description;
                // A class flagged as both module and settings goes to Environments only, because
                // the module check comes first.
                if (navigationClass.ModuleItem.IsModule)
                {
                    response.Environments.Add(env);
                }
                else if (navigationClass.ModuleItem.IsSettings)
                {
                    response.Settings.Add(env);
                }
            }
            // Only apps marked InMenu appear, and an app with a MenuConditionalCheck must also
            // pass it; a null check counts as passing.
            foreach (AppConfigurationItem app in application.GetApplications().Where(i => i.InMenu).Where(i => i.MenuConditionalCheck == null || i.MenuConditionalCheck()))
            {
                App item = new App();
                item.Icon = app.Icon;
                item.Label = app.Label;
                item.Group = app.Group;
                item.Name = app.Name;
                response.Apps.Add(item);
            }
        }

        /// <summary>
        /// Passes straight through to the security mapping's access policy list.
        /// </summary>
        public IEnumerable<UserProfileInformation> GetAccessPolicies()
        {
            return Application.Current.Mapping.Security.GetAccessPolicies();
        }

        /// <summary>
        /// Builds the signed-in user's view: name, capability flags, navigation, and a fallback
        /// start path. Throws NotAuthenticatedException before doing any work when no user is
        /// signed in.
        /// </summary>
        public UserConfiguration GetCurrentUser()
        {
            if (!Application.Current.User.IsSignedIn)
            {
                throw new NotAuthenticatedException();
            }
            LANVAROWebApplication application = Output.Application.Current.ResolveModule<LANVAROWebApplication>(true);
            UserConfiguration response = new UserConfiguration();
            response.Name = Application.Current.User.Account.ToString();
            response.ShortName = Application.Current.User.Account.GetShortName();
            // Settings are offered if the user has settings access or the model defines any
            // settings environment, even when the user lacks direct settings access.
            response.HasSettings = Application.Current.User.CanAccessSettings() || Application.Current.Mapping.Model.HasSettingEnvironments();
            response.HasDashboard = application.HasDefaultView() && application.HasGlobalDashboardContentProvider();
            // Analytics needs both the StatisticsModule and a default analytics provider; a
            // missing module short-circuits before the provider check.
            response.HasAnalytics = Output.Application.Current.HasModule<StatisticsModule>() && Application.Current.Mapping.Statistics.HasDefaultAnalyticsProvider();
            LoadNavigationStructure(response);
            // Without a dashboard, the start path is the first module class the user can read,
            // lower-cased. If none is readable, DefaultPath stays null.
            if (!response.HasDashboard)
            {
                Mapping.Class navigationClass = Output.Application.Current.Mapping.Model.GetModel(true).Where(i => i.ModuleItem.IsModule && Application.Current.User.CanRead(i.GetPointer())).FirstOrDefault();
                if (navigationClass != null)
                {
                    response.DefaultPath = navigationClass.Path.ToString().ToLower();
                }
            }
            // DefaultApp is the same fixed value for every user.
            response.DefaultApp = "warehouse";
            return response;
        }
        /// <summary>
        /// Builds a new configuration on every call; nothing is cached between requests.
        /// </summary>
        public ApplicationConfiguration GetConfiguration()
        {
            return ApplicationConfiguration.Load();
        }
        /// <summary>
        /// First-time setup. Only while the adapter is not configured does it create the store from
        /// the supplied connection details and initial user, then sign that user in. Once
        /// configured, every call throws NotAuthorizedException.
        /// </summary>
        public SigninResponse Configure(SetupConfiguration configuration)
        {
            if (!AdapterFactory.IsConfigured)
            {
                // The initial user must exist after Implement, because the next lines read its
                // security profile to issue the first token.
                EntityStoreAdministrator.Implement(configuration.Store.GetConnectionString(), true, configuration.User.Username, configuration.User.MailAddress);
                User user = User.GetByUsername(configuration.User.Username);
                GeneratedToken tok = KeyIssuerStore.GenerateToken("user", user.GetSecurityProfile());
                return new SigninResponse
                {
                    Expires = tok.Expires,
                    AccessToken = tok.AccessToken,
                    RefreshToken = tok.RefreshToken,
                    IsExpired = IsExpired(configuration.User.Username)
                };
            }
            throw new NotAuthorizedException("The application is already configured");
        }
        /// <summary>
        /// Used by all sign-in responses. It throws AccountNotExistException for a missing user or
        /// one not allowed to log in, so a response is only built for usable accounts. Otherwise it
        /// returns the user's own expiry flag.
        /// </summary>
        private bool IsExpired(string username)
        {
            User user = User.GetByUsername(username);
            if (user == null || !user.IsAllowedLogin())
            {
                throw new AccountNotExistException();
            }
            return user.IsExpired();
        }

        /// <summary>
        /// Exchanges a token for a new one built from the profile the token carries. An
        /// InvalidTokenException is turned into a NOT_AUTHENTICATED APIException; the account
        /// check's AccountNotExistException is not caught and propagates as is.
        /// </summary>
        public GeneratedToken Refresh(string tokenString) {
            try {
                ISecurityProfile profile = KeyIssuerStore.GetSigninInformation(new AuthenticationToken(tokenString));
                if (profile == null || !profile.IsAllowedLogin()) {
                    throw new AccountNotExistException();
                }
                return KeyIssuerStore.GenerateToken("user", profile);
            } catch (InvalidTokenException ex) {
                throw new APIException(CALRIBEX.LANVARO.API.StatusCode.NOT_AUTHENTICATED, "Invalid username or password", ex);
            }
        }

        /// <summary>
        /// Signs in from an existing token by resolving the token's profile name to a User. The new
        /// token is generated from the user's current security profile, not from the profile in the
        /// presented token.
        /// </summary>
        public SigninResponse SigninWithToken(string tokenString)
        {
            ISecurityProfile profile = KeyIssuerStore.GetSigninInformation(new AuthenticationToken(tokenString));
            // A null profile is treated like an unknown user, so both cases end in
            // AccountNotExistException.
            User user = profile == null ? null : User.GetByUsername(profile.Name);
            if (user == null)
            {
                throw new AccountNotExistException();
            }
            GeneratedToken tok = KeyIssuerStore.GenerateToken("user", user.GetSecurityProfile());
            return new SigninResponse
            {
                Expires = tok.Expires,
                AccessToken = tok.AccessToken,
                RefreshToken = tok.RefreshToken,
                IsExpired = IsExpired(user.UserName)
            };

        }
        /// <summary>
        /// Password sign-in. With two-factor enabled it never returns tokens: it sends a one-time
        /// code and throws VerificationRequiredException, and the client must finish through
        /// VerifyAccount.
        /// </summary>
        public SigninResponse Signin(string username, string password)
        {
            User user = User.GetByUsernameAndPassword(username, password);
            if (user == null || !user.IsAllowedLogin())
            {
                // Pending entity changes are flushed before the failure is reported.
                EntityStore.Flush();
                throw new AccountNotExistException();
            }
            else
            {
                int OTP;
                if (Application.Current.Configuration.Security.Enable2Factor)
                {
                    // The code is stored per device and user, so VerifyAccount must be called from
                    // the same DeviceID to match it.
                    OTP = OTPStore.Generate(Application.Current.User.DeviceID, user.ID);
                    user.OnLoginSuccess();
                    user.SendOTPToken(OTP);
                    // Flushed before throwing so the login-success update and the code send are
                    // persisted even though the call ends in an exception.
                    EntityStore.Flush();
                    throw new VerificationRequiredException();
                }
                GeneratedToken tok = KeyIssuerStore.GenerateToken("user", user.GetSecurityProfile());
                return new SigninResponse
                {
                    Expires = tok.Expires,
                    AccessToken = tok.AccessToken,
                    RefreshToken = tok.RefreshToken,
                    IsExpired = IsExpired(username)
                };
            }
        }
        /// <summary>
        /// Starts account recovery for a username. EntityStore.Rollback runs before the lookup so
        /// only the changes made by Recover are flushed. Any AccountException raised in the block
        /// is rethrown as NotAuthorizedException with the same message and the original as inner
        /// exception.
        /// </summary>
        public void Recover(string username)
        {
            try
            {
                EntityStore.Rollback();
                User user = User.GetByUsername(username);
                if (user == null || !user.IsAllowedReset())
                {
                    throw new AccountNotExistException();
                }
                user.Recover();
                EntityStore.Flush();
            }
            catch (AccountException ex)
            {
                throw new NotAuthorizedException(ex.Message, ex);
            }
        }
        /// <summary>
        /// Completes two-factor sign-in. A valid code for this device and user returns tokens,
        /// records the login and removes the code. An invalid code issues and sends a fresh code,
        /// then throws VerificationRequiredException so the client can retry.
        /// </summary>
        public SigninResponse VerifyAccount(string username, int code)
        {
            User user = User.GetByUsername(username);
            if (user == null)
            {
                throw new AccountNotExistException();
            }
            if (OTPStore.IsValid(Application.Current.User.DeviceID, user.ID, code))
            {
                // Tokens and the IsExpired check are built before OnLoginSuccess and Flush;
                // IsExpired can still throw AccountNotExistException here, before any of those
                // steps.
                GeneratedToken tok = KeyIssuerStore.GenerateToken("user", user.GetSecurityProfile());
                SigninResponse response = new SigninResponse
                {
                    Expires = tok.Expires,
                    AccessToken = tok.AccessToken,
                    RefreshToken = tok.RefreshToken,
                    IsExpired = IsExpired(username)
                };
                user.OnLoginSuccess();
                EntityStore.Flush();
                // The code is removed only after a successful verification, so it cannot be used
                // again from this device.
                OTPStore.Remove(Application.Current.User.DeviceID, user.ID);
                return response;
            }
            else
            {
                int OTP = OTPStore.Generate(Application.Current.User.DeviceID, user.ID);
                user.SendOTPToken(OTP);
                throw new VerificationRequiredException();
            }
        }
        /// <summary>
        /// Changes the password of the account named by the token and returns a new token from the
        /// updated profile. Rollback first discards pending changes, so the flush persists only the
        /// password change.
        /// </summary>
        public GeneratedToken Change(string token, string password)
        {
            EntityStore.Rollback();
            ISecurityProfile profile = KeyIssuerStore.GetSigninInformation(new AuthenticationToken(token));
            if (profile == null || !profile.IsAllowedLogin())
            {
                throw new AccountNotExistException();
            }
            // The user is loaded by the token profile's ID, not by name, so a rename does not
            // break the lookup.
            User user = EntityStore.Load<User>(profile.ID);
            user.ChangePassword(password);
            EntityStore.Flush();
            return KeyIssuerStore.GenerateToken("user", user.GetSecurityProfile());
        }
        /// <summary>
        /// Same exchange as Refresh, but without catching InvalidTokenException, so token errors
        /// are not converted to an APIException here.
        /// </summary>
        public GeneratedToken RefreshAccessToken(string tokenString)
        {
            ISecurityProfile profile = KeyIssuerStore.GetSigninInformation(new AuthenticationToken(tokenString));
            if (profile == null || !profile.IsAllowedLogin())
            {
                throw new AccountNotExistException();
            }
            return KeyIssuerStore.GenerateToken("user", profile);
        }

        /// <summary>
        /// Returns analytics for a pointer, or for the whole application when the pointer is null.
        /// The result is null when no provider matches.
        /// </summary>
        public AnalyticsResponse GetAnalytics(ContentPointer pointer)
        {
            IEnumerable<IStatisticsProvider> providers = Application.Current.Mapping.Statistics.GetAnalyticsProvider(pointer);
            // Count() enumerates the provider sequence once here and again in the loop below.
            if (providers != null && providers.Count() > 0)
            {
                AnalyticsResponse response = new AnalyticsResponse();
                if (pointer != null)
                {
                    // Collection pointers are labelled by the most specific name available:
                    // sub-module, then module, then the class label. A class with empty
                    // SubModuleName and ModuleName "Sales" gets AnalyticsFor formatted with
                    // "Sales".
                    if (pointer.IsCollectionPointer)
                    {
                        if (!string.IsNullOrEmpty(pointer.NavigationClass.ModuleItem.SubModuleName))
                        {
                            response.Label = string.Format(UITranslations.AnalyticsFor, pointer.NavigationClass.ModuleItem.SubModuleName);
                        }
                        else if (!string.IsNullOrEmpty(pointer.NavigationClass.ModuleItem.ModuleName))
                        {
                            response.Label = string.Format(UITranslations.AnalyticsFor, pointer.NavigationClass.ModuleItem.ModuleName);
                        }
                        else
                        {
                            response.Label = string.Format(UITranslations.AnalyticsFor, pointer.NavigationClass.Label);
                        }
                    }
                    else
                    {
                        // For a single entity the label uses the loaded entity's string form as
                        // the format argument.
                        IEntity entity = EntityStore.Load(pointer.Identifier);
                        response.Label = string.Format(UITranslations.AnalyticsFor, entity);
                    }
                }
                else
                {
                    response.Label = UITranslations.Analytics;
                }
                // Items are concatenated in provider order, so each provider's content stays
                // grouped together.
                foreach (IStatisticsProvider provider in providers)
                {
                    response.Items.AddRange(provider.GetContent());
                }

                return response;
            }
            return null;
        }
        /// <summary>
        /// Collects the global dashboard into one DashboardData by letting each provider write into
        /// it in enumeration order. Throws NotAuthorizedException when the application returns no
        /// providers.
        /// </summary>
        public DashboardData GetDashboard()
        {
            LANVAROWebApplication application = Output.Application.Current.ResolveModule<LANVAROWebApplication>(true);
            DashboardData details = new DashboardData();
            IEnumerable<IDashboardContentProvider> providers = application.GetGlobalDashboardContentProvider();
            if (providers == null || providers.Count() == 0)
            {
                throw new NotAuthorizedException("No dashboard available for current user");
            }
            foreach (IDashboardContentProvider provider in providers)
            {
                provider.SetDetails(details);
            }
            return details;
        }
        /// <summary>
        /// Returns statistics for a pointer, or the default set when the pointer is null. The
        /// result is null when the provider lookup returns null, and an empty sequence when it
        /// returns no providers.
        /// </summary>
        public IEnumerable<StatisticsContent> GetStatistics(ContentPointer pointer)
        {
            IEnumerable<IStatisticsProvider> providers = null;
            if (pointer != null)
            {
                providers = Application.Current.Mapping.Statistics.GetStatisticsProvider(pointer);
            }
            else
            {
                providers = Application.Current.Mapping.Statistics.GetDefaultStatisticsProvider();
            }
            if (providers != null)
            {
                // Select and SelectMany are deferred, so each provider's GetContent runs only when
                // the caller enumerates the result, and again on every enumeration.
                return providers.Select(i => i.GetContent()).SelectMany(i => i);
            }
            return null;
        }
    }
}
