/*
 * A plain property bag with no logic of its own. App.OnStartup passes Username, WindowsUsername
 * and Password to LyncManager.IsLoggedIn, and passes OpenRelays, the call timeout, AutoAnswer and
 * IsVideoCall to the LyncManager constructor.
 */
using System.Collections.Generic;

namespace HelloDoor
{
    /// <summary>
    /// The settings that SettingsManager.Read takes from settings.xml.
    /// </summary>
    public class AppSettings
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string WindowsUsername { get; set; }
        public string BannerText { get; set; }
        public int CallTimeoutInMilliSeconds { get; set; }
        public List<OpenRelay> OpenRelays { get; set; }
        public bool ShowKeypad { get; set; }
        public bool ShowSearchDir { get; set; }
        public bool ShowRemoteVideo { get; set; }
        public bool ShowHelloDoorVideo { get; set; }
        public bool ShowSearchFavOnly { get; set; }
        public bool AutoAnswer { get; set; }
        public bool IsVideoCall { get; set; }

        #region Layout
        /// <summary>
        /// App.OnStartup checks TabInterface first, then DirectoryInterface. When both are false
        /// the Interface.xml layout is used whatever DefaultInterface holds, and when both are true
        /// only the tab layout is loaded.
        /// </summary>
        public bool TabInterface { get; set; }
        public bool DefaultInterface { get; set; }
        public bool DirectoryInterface { get; set; }
        public string TabCenterText { get; set; }
        public List<Tab.TabCategory> TabCategories { get; set; }
        public bool IsDirectoryContentWebURL { get; set; }
        public string DirectoryContentAddress { get; set; }
        public bool IsDirectoryBottomContactSourceLocal { get; set; }
        public List<VideoContact> DirectoryBottomContacts { get; set; }
        public string DirectoryTenantID { get; set; }
        public string DirectoryADGroupName { get; set; }
        public List<ButtonVideoContactWrapper> ContactstoCall { get; set; }
        #endregion
    }
}
