/*
 * Provides a WPF window for editing an organization's application configurations. On load it fills
 * the navigation drawer's AppList with the organization's apps from SQL, loads the config for
 * appKey (or a blank one), binds it as DataContext and shows the config page. Each menu click
 * first offers to save unsaved edits on the config page. It then switches the content to the
 * groups page, the users page, or a chosen app's config, and the "AddNew" tag starts a fresh
 * config and sets isNew.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace lorvaNia
{
    public partial class AppConfigure : Window
    {
        /// <summary>
        /// Replaced, not mutated, on each load or "AddNew" selection, so anything holding the older
        /// instance keeps the old values.
        /// </summary>
        public AppConfig appConfig = new AppConfig();
        /// <summary>
        /// Key of the app to open first; null makes Window_Loaded start from an empty config.
        /// </summary>
        public string appKey;
        /// <summary>
        /// Set only when "AddNew" is chosen; nothing here resets it to false.
        /// </summary>
        public bool isNew;

        public AppConfigure()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fetches the JSON for the key from SQL and deserializes it; a null key gives a blank
        /// AppConfig without any query.
        /// </summary>
        private async Task LoadAppConfig(string appKey)
        {
            if (appKey is not null)
            {
                var appJson = await SQL.GetAppConfig(appKey);
                appConfig = JsonConvert.DeserializeObject<AppConfig>(appJson);
            }
            else
            {
                appConfig = new AppConfig();
            }
        }

        private async void NavigationDrawer_ItemClicked(object sender, Syncfusion.UI.Xaml.NavigationDrawer.NavigationItemClickedEventArgs e)
        {
            var selectedItem = e.Item;
            // Fixed headers pick a page; any other header is an app entry added in Window_Loaded,
            // whose Tag holds the app key or "AddNew".
            switch (selectedItem.Header.ToString())
            {
                case "Groups":
                    await PromptToSave();
                    NavigationDrawer.ContentView = new AppConfigPages.GroupsPage();
                    break;

                case "Users":
                    await PromptToSave();
                    NavigationDrawer.ContentView = new AppConfigPages.UsersPage();
                    break;

                // "Applications" does nothing: no save prompt and no page change.
                case "Applications":
                    break;

                default:
                    // The prompt runs before appConfig is replaced, so a save still works on the
                    // config that is being left.
                    await PromptToSave();
                    if (selectedItem.Tag.ToString() != "AddNew")
                    {
                        await LoadAppConfig(selectedItem.Tag.ToString());
                    }
                    else
                    {
                        isNew = true;
                        appConfig = new AppConfig();
                    }
                    NavigationDrawer.ContentView = new AppConfigPages.AppConfigPage();
                    break;
            }
        }

        private async Task PromptToSave()
        {
            // Compares the full type name as a string, so only the config page, not the groups or
            // users pages, is checked for edits.
            if (NavigationDrawer.ContentView.GetType().ToString() == "lorvaNia.AppConfigPages.AppConfigPage")
            {
                var contentView = (AppConfigPages.AppConfigPage)NavigationDrawer.ContentView;
                // Unsaved edits are detected through the dock's BindingGroup; in demo mode they
                // are dropped without asking.
                if (contentView.dock.BindingGroup.IsDirty)
                {
                    if (!Global.inDemoMode)
                    {
                        var msg = MessageBox.Show("Do you want to save your changes?", Global.AppTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                        if (msg == MessageBoxResult.Yes)
                        {
                            await contentView.UpdateSettings();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the markup in a Path element, parses it, and clears path.Data before returning so
        /// the geometry is no longer held by the temporary Path.
        /// </summary>
        private static Windows.UI.Xaml.Media.Geometry PathMarkupToGeometry(string pathMarkup)
        {
            var path = Windows.UI.Xaml.Markup.XamlReader.Load(
                "<Path xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><Path.Data>" + pathMarkup + "</Path.Data></Path>"
            ) as Windows.UI.Xaml.Shapes.Path;
            var geometry = path.Data;
            path.Data = null;
            return geometry;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Configuration for " + Global.selectedOrg;

            // build the menu
            var appListJson = await SQL.GetOrgAppList(Global.selectedOrgID);
            // A null result, as from the JSON text "null", adds no entries.
            var appList = JsonConvert.DeserializeObject<IEnumerable<OrgAppList>>(appListJson);
            if (appList is not null)
            {
                foreach (var app in appList)
                {
                    // Archived apps get a "(!) " prefix; the Tag carries AppKey for the default
                    // branch of NavigationDrawer_ItemClicked.
                    var item = new Syncfusion.UI.Xaml.NavigationDrawer.NavigationItem() { Header = (app.Archived ? "(!) " : "") + app.AppName, Tag = app.AppKey };
                    AppList.Items.Add(item);
                }
            }

            // The initial config is loaded and bound before the first page is created.
            await LoadAppConfig(appKey);
            DataContext = appConfig;
            NavigationDrawer.ContentView = new AppConfigPages.AppConfigPage();
        }
    }
}
