/*
 * Builds the application's settings object from an XML file kept under the shared application-data
 * folder. Read first has getSettingDir seed that file from the copy shipped beside the executable.
 * It then parses the file with XDocument into AppSettings, decrypting the password and relay URLs
 * that carry the configured prefix. If any of those values was stored as plain text, it
 * deserializes the same file into HelloDoorSettings, encrypts those values and rewrites the file
 * through XMLManagement. The rest of the file holds the serializable classes that mirror that XML,
 * licence checks through LexActivator, a delegate-based WPF command and a XAML converter that
 * turns relative paths into file Uris.
 */
using log4net;
using Microsoft.Lync.Model;
using Microsoft.Lync.Model.Conversation;
using Microsoft.VisualStudio.Threading;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Xml.Linq;
using Cryptlex;
using System.Xml.Serialization;
using System.Xml;

namespace HelloDoor
{
    /// <summary>
    /// Reads settings through Read; SettingsPath holds the state shared between getSettingDir, the
    /// XDocument parse and the later serializer write-back.
    /// </summary>
    public class SettingsManager
    {
        /// <summary>
        /// Starts as a bare file name; after Read it holds the full shared path. A second Read
        /// passes that rooted path to Path.Combine, which returns it unchanged, so the same file is
        /// used.
        /// </summary>
        private string SettingsPath { get; set; }

        public SettingsManager()
        {
            SettingsPath = "settings.xml";
        }

        /// <summary>
        /// Makes sure a folder named by the appName app setting exists under CommonApplicationData
        /// and returns the settings file path inside it. The shared copy is created from the
        /// default file only when it is absent, so later edits in the shared copy are never
        /// overwritten.
        /// </summary>
        public string getSettingDir(string settingFileName)
        {
            string commondirpath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            commondirpath = System.IO.Path.Combine(commondirpath, ConfigurationManager.AppSettings["appName"]);
            if (!System.IO.Directory.Exists(commondirpath))
            {
                System.IO.Directory.CreateDirectory(commondirpath);
            }

            string defaultSettingsFile = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, settingFileName);
            string sharedSettingsFile = System.IO.Path.Combine(commondirpath, settingFileName);
            
            if (!System.IO.File.Exists(sharedSettingsFile))
            {
                // Throws if the default file beside the executable is missing, so a first run
                // needs that file deployed.
                System.IO.File.Copy(defaultSettingsFile, sharedSettingsFile);
            }
            return sharedSettingsFile;
               
        }


        /// <summary>
        /// Parses the shared settings file into AppSettings. Elements read through a plain .Value
        /// must exist or a NullReferenceException ends the read; those read through ?. fall back to
        /// false or null.
        /// </summary>
        public AppSettings Read()
        {
            
            // Set when a secret was found in plain text; they decide whether the file is rewritten
            // with encrypted values at the end.
            Boolean passwordWriteBackNeeded = false;
            Boolean relayUrlWriteBackNeeded = false;
            string AESKey = "YOUR_AES_KEY";

            AppSettings appSettings = new AppSettings();

            SettingsPath = getSettingDir(SettingsPath);
            XDocument sxDoc = XDocument.Load(SettingsPath);
            XElement loginElement = sxDoc.Root.Element("logincredentials");
            appSettings.Username = loginElement.Attribute("username").Value;
            appSettings.Password = loginElement.Attribute("password").Value;

            // The prefixOutput app setting marks an encrypted value. An unprefixed password is
            // used as it stands and flagged so it gets encrypted on disk.
            if (appSettings.Password.StartsWith(ConfigurationManager.AppSettings["prefixOutput"]))
            {
                appSettings.Password = Encryter.Crypto.DecryptStringAES(appSettings.Password, AESKey, ConfigurationManager.AppSettings["prefixOutput"]);
            }
            else
            {
                passwordWriteBackNeeded = true;
            }

            // An absent or empty windowsusername attribute falls back to the login username.
            appSettings.WindowsUsername = loginElement.Attribute("windowsusername") != null && loginElement.Attribute("windowsusername").Value != string.Empty ? loginElement.Attribute("windowsusername").Value : appSettings.Username;

            // Trimming happens after decryption, so padding inside the stored secret does not
            // reach callers.
            appSettings.Username = appSettings.Username.Trim();
            appSettings.Password = appSettings.Password.Trim();
            appSettings.WindowsUsername = appSettings.WindowsUsername.Trim();

            XElement serviceElement = sxDoc.Root.Element("webservice");
            XElement BannerText = sxDoc.Root.Element("bannertext");
            appSettings.BannerText = BannerText.Value;

            XElement CallTimeoutInSeconds = sxDoc.Root.Element("CallTimeoutInSeconds");
            // "30" gives 30000 ms; a missing or empty element gives 60000; a non-numeric value
            // also gives 60000 through ConvertSecondsToMillSeconds.
            appSettings.CallTimeoutInMilliSeconds = (CallTimeoutInSeconds != null && CallTimeoutInSeconds.Value != string.Empty) ? ConvertSecondsToMillSeconds(CallTimeoutInSeconds.Value) : 60000;

            // Descendants searches the whole tree, so OpenRelay elements are found at any depth.
            var openRelays = sxDoc.Root.Descendants("OpenRelay");
            appSettings.OpenRelays = new List<OpenRelay>();

            foreach (var openRelay in openRelays)
            {
                OpenRelay openRelayobj = new OpenRelay();
                openRelayobj.webservice = new WebService();
                // Each OpenRelay must contain a webservice element with a url attribute and an
                // OpenCommands element; the text of every child of OpenCommands becomes a command,
                // whatever the child's name.
                openRelayobj.webservice.url = openRelay.Element("webservice").Attribute("url").Value;
                var OpenCommands = openRelay.Element("OpenCommands").Elements();
                openRelayobj.OpenCommands = OpenCommands.Select(y => y.Value).ToList();


                //Check If URL is clear text - Save encrypted
                if (openRelayobj.webservice.url.StartsWith(ConfigurationManager.AppSettings["prefixOutput"]))
                {
                    openRelayobj.webservice.url = Encryter.Crypto.DecryptStringAES(openRelayobj.webservice.url, AESKey, ConfigurationManager.AppSettings["prefixOutput"]);
                }
                else
                {
                    // A single plain-text URL flags the write-back; the write-back then encrypts
                    // only the URLs that still lack the prefix.
                    relayUrlWriteBackNeeded = true;
                }
                appSettings.OpenRelays.Add(openRelayobj);
            }

            // ShowKeypad and ShowSearchDir are required; the next five flags are optional and
            // count as false when absent. Any value other than "true", ignoring case and
            // surrounding spaces, is false.
            XElement ShowKeypad = sxDoc.Root.Element("ShowKeypad");
            appSettings.ShowKeypad = (ShowKeypad.Value.Trim().ToLower() == "true");

            XElement ShowSearchDir = sxDoc.Root.Element("ShowSearchDir");
            appSettings.ShowSearchDir = (ShowSearchDir.Value.Trim().ToLower() == "true");

            XElement ShowRemoteVideo = sxDoc.Root.Element("ShowRemoteVideo");
            appSettings.ShowRemoteVideo = (ShowRemoteVideo?.Value.Trim().ToLower() == "true");

            // The element name ShowHelloDoorVIdeo must match the serialized property of the same
            // spelling in HelloDoorSettings.
            XElement ShowHelloDoorVideo = sxDoc.Root.Element("ShowHelloDoorVIdeo");
            appSettings.ShowHelloDoorVideo = (ShowHelloDoorVideo?.Value.Trim().ToLower() == "true");

            XElement ShowSearchFavOnly = sxDoc.Root.Element("ShowSearchFavOnly");
            appSettings.ShowSearchFavOnly = (ShowSearchFavOnly?.Value.Trim().ToLower() == "true");

            XElement AutoAnswer = sxDoc.Root.Element("AutoAnswer");
            appSettings.AutoAnswer = (AutoAnswer?.Value.Trim().ToLower() == "true");

            XElement VideoCall = sxDoc.Root.Element("VideoCall");
            appSettings.IsVideoCall = (VideoCall?.Value.Trim().ToLower() == "true");
            
            // "Tab" and " tab " both select the tab layout; "default" selects the default one;
            // anything else, including an empty value, selects the directory layout.
            string Layout = sxDoc.Root.Element("Layout").Value.Trim().ToLower();
            if (Layout == "tab")
            {
                appSettings.TabInterface = true;
            }
            else if (Layout == "default")
            {
                appSettings.DefaultInterface = true;
            }
            else
            {
                appSettings.DirectoryInterface = true;
            }


            HelloDoorSettings settingsObj = null;

            // The tab and directory layouts both switch off search, keypad and favourites-only,
            // overriding whatever the file says.
            if (appSettings.TabInterface)
            {
                appSettings.ShowSearchDir = false;
                appSettings.ShowKeypad = false;
                appSettings.ShowSearchFavOnly = false;

                XElement TabCenterText = sxDoc.Root.Element("TabCenterText");
                appSettings.TabCenterText = TabCenterText.Value;

                // Deserializes the same file a second time to get the typed tab categories. The
                // object is kept in settingsObj, so a later write-back reuses it with its tab data
                // intact.
                settingsObj = XMLManagement<HelloDoorSettings>.ReadFromXML(SettingsPath);
                appSettings.TabCategories = settingsObj.TabCategories;
            }
            else 
            {
                if(appSettings.DirectoryInterface)
                {
                    appSettings.ShowSearchDir = false;
                    appSettings.ShowKeypad = false;
                    appSettings.ShowSearchFavOnly = false;

                    // Unlike most flags, these two are compared without trimming, so surrounding
                    // whitespace makes them false.
                    appSettings.IsDirectoryContentWebURL = sxDoc.Root.Element("IsDirectoryContentWebURL").Value.ToLower() == "true";
                    
                    appSettings.DirectoryContentAddress = sxDoc.Root.Element("DirectoryContentAddress").Value.Trim();

                    appSettings.IsDirectoryBottomContactSourceLocal = sxDoc.Root.Element("IsDirectoryBottomContactSourceLocal").Value.ToLower() == "true";

                    if (appSettings.IsDirectoryBottomContactSourceLocal)
                    {
                        appSettings.DirectoryBottomContacts = new List<VideoContact>();
                        var directoryContacts = sxDoc.Root.Descendants("DirectoryBottomContact");
                        foreach (var contact in directoryContacts)
                        {
                            VideoContact videoContact = new VideoContact();
                            videoContact.Sipaddress = contact.Element("sipaddress").Value.Trim();
                            videoContact.Label = contact.Element("label").Value.Trim();
                            videoContact.Detail = contact.Element("detail").Value.Trim();
                            videoContact.ButtonImagePath = contact.Element("buttonimagepath").Value.Trim();
                            appSettings.DirectoryBottomContacts.Add(videoContact);
                        }
                    }
                    else
                    {
                        // DirectoryTenantID is required; DirectoryADGroupName may be absent and
                        // then stays null.
                        appSettings.DirectoryTenantID = sxDoc.Root.Element("DirectoryTenantID").Value.Trim();

                        appSettings.DirectoryADGroupName = sxDoc.Root.Element("DirectoryADGroupName")?.Value.Trim();
                    }
                }
                // Button contacts are read for both the default and directory layouts, but not for
                // tab.
                appSettings.ContactstoCall = new List<ButtonVideoContactWrapper>();
                var buttonContacts = sxDoc.Root.Descendants("buttonContact");
                // A buttonContact with three child elements gives three cascade entries. Only the
                // first takes the label and buttonimagepath attributes, which both must exist. The
                // sip address comes from each child's text.
                for (int i =0; i< buttonContacts.Count(); i++)
                {
                    var buttonContact = buttonContacts.ElementAt(i);
                    ButtonVideoContactWrapper buttonVideoContactWrapper = new ButtonVideoContactWrapper();
                    buttonVideoContactWrapper.CascadeVideoContacts = new List<VideoContact>();
                    var videoContacts = buttonContact.Elements();
                    for (int j = 0; j < videoContacts.Count(); j++)
                    {
                        VideoContact videoContact = new VideoContact();
                        if (j == 0)
                        {
                            videoContact.Label = buttonContact.Attribute("label").Value;
                            videoContact.ButtonImagePath = buttonContact.Attribute("buttonimagepath").Value;
                        }
                       
                        videoContact.Sipaddress = videoContacts.ElementAt(j).Value;
                        // Entries before the last are marked as not last; the final entry keeps
                        // whatever value VideoContact starts with.
                        if (j != (videoContacts.Count()-1))
                            videoContact.IsLastIndexInCascadeList = false;
                        buttonVideoContactWrapper.CascadeVideoContacts.Add(videoContact);
                    }
                    appSettings.ContactstoCall.Add(buttonVideoContactWrapper);
                }
            }

            if (passwordWriteBackNeeded | relayUrlWriteBackNeeded)
            {
                // In tab mode settingsObj was already loaded. Otherwise it is loaded now, and its
                // tab fields are nulled so XmlSerializer does not write those elements.
                if (appSettings.DefaultInterface || appSettings.DirectoryInterface)
                {
                    settingsObj = XMLManagement<HelloDoorSettings>.ReadFromXML(SettingsPath);
                    settingsObj.TabCenterText = null;
                    settingsObj.TabCategories = null;
                }
                // Encrypts the password as stored in the file, not the trimmed value held in
                // appSettings.
                if (passwordWriteBackNeeded)
                    settingsObj.logincredentials.password = Encryter.Crypto.EncryptStringAES(settingsObj.logincredentials.password, AESKey, ConfigurationManager.AppSettings["prefixOutput"]);

                if (relayUrlWriteBackNeeded)
                {
                    foreach (OpenRelay relay in settingsObj.OpenRelays)
                    {
                        if (!relay.webservice.url.StartsWith(ConfigurationManager.AppSettings["prefixOutput"]))
                        {
                            relay.webservice.url = Encryter.Crypto.EncryptStringAES(relay.webservice.url, AESKey, ConfigurationManager.AppSettings["prefixOutput"]);
                        }
                    }
                }
                // The file is deleted and rewritten in full from settingsObj, so its content after
                // this point is whatever HelloDoorSettings serializes.
                System.IO.File.Delete(SettingsPath);
                XMLManagement<HelloDoorSettings>.SaveToXML(SettingsPath, settingsObj);
            }

            return appSettings;
        }

        /// <summary>
        /// "45" returns 45000; unparsable text such as "abc" or "" returns 60000.
        /// </summary>
        public static int ConvertSecondsToMillSeconds(string seconds)
        {
            int value = 0;
            if (!int.TryParse(seconds, out value))
                return 60000;
            return value * 1000;
        }
        
    }
    /// <summary>
    /// Mirrors the settings file for XmlSerializer under a root element named root; property names
    /// are the element names that Read looks up.
    /// </summary>
    [XmlRoot("root")]
    public class HelloDoorSettings
    {
        /// <summary>
        /// Lists without array attributes serialize as a wrapper named after the property holding
        /// items named after the item type. This matches the buttonContact, OpenRelay and
        /// DirectoryBottomContact names that Read searches for.
        /// </summary>
        public List<buttonContact> buttonContacts { get; set; }

        [XmlElement]
        public LoginCredential logincredentials { get; set; }
        [XmlElement]
        public int CallTimeoutInSeconds { get; set; }
        [XmlElement]
        public string bannertext { get; set; }
        public List<OpenRelay> OpenRelays { get; set; }
        /// <summary>
        /// Flags are kept as strings so the file text round-trips unchanged through a write-back.
        /// </summary>
        [XmlElement]
        public string ShowKeypad { get; set; }
        [XmlElement]
        public string ShowSearchDir { get; set; }
        [XmlElement]
        public string ShowRemoteVideo { get; set; }
        [XmlElement]
        public string ShowHelloDoorVIdeo { get; set; }
        [XmlElement]
        public string ShowSearchFavOnly { get; set; }
        [XmlElement]
        public string AutoAnswer { get; set; }
        [XmlElement]
        public string VideoCall { get; set; }
        [XmlElement]
        public string Layout { get; set; }
        [XmlElement]
        public string TabCenterText { get; set; }
        [XmlArray("TabCategories"), XmlArrayItem("TabCategory")]
        public List<Tab.TabCategory> TabCategories { get; set; }
        
        [XmlElement]
        public string IsDirectoryContentWebURL { get; set; }

        [XmlElement]
        public string DirectoryContentAddress { get; set; }

        [XmlElement]
        public string IsDirectoryBottomContactSourceLocal { get; set; }

        public List<DirectoryBottomContact> DirectoryBottomContacts { get; set; }

        [XmlElement]
        public string DirectoryTenantID { get; set; }

        [XmlElement]
        public string DirectoryADGroupName { get; set; }


    }
    /// <summary>
    /// One relay endpoint with the commands sent to it; shared by the serializer and by
    /// AppSettings.OpenRelays.
    /// </summary>
    public class OpenRelay
    {
        [XmlElement]
        public WebService webservice { get; set; }

        /// <summary>
        /// Items are written as opencommand elements inside OpenCommands, while Read accepts any
        /// child element name.
        /// </summary>
        [XmlArray("OpenCommands") ,XmlArrayItem("opencommand")]
        public List<string> OpenCommands { get; set; }

    }
    /// <summary>
    /// XmlElement on the list writes each sip address as a repeated sipaddress element directly
    /// inside buttonContact, with no wrapper, in cascade order.
    /// </summary>
    public class buttonContact
    {
        [XmlElement]
        public List<string> sipaddress { get; set; }

        [XmlAttribute]
        public string label { get; set; }

        [XmlAttribute]
        public string buttonimagepath { get; set; }
    }

    /// <summary>
    /// Directory bottom-bar contact as written in the file; Read copies these four fields into
    /// VideoContact.
    /// </summary>
    public class DirectoryBottomContact
    {
        [XmlElement]
        public string sipaddress { get; set; }

        [XmlElement]
        public string label { get; set; }

        [XmlElement]
        public string detail { get; set; }

        [XmlElement]
        public string buttonimagepath { get; set; }
    }

    /// <summary>
    /// url holds either a plain-text address or a prefixed encrypted one.
    /// </summary>
    public class WebService
    {
        [XmlAttribute]
        public string url { get; set; }
    }

    /// <summary>
    /// Attributes of the logincredentials element; password may be stored encrypted with the
    /// prefix.
    /// </summary>
    public class LoginCredential
    {
        [XmlAttribute]
        public string username { get; set; }

        [XmlAttribute]
        public string windowsusername { get; set; }

        [XmlAttribute]
        public string password { get; set; }
    }
    /// <summary>
    /// Generic XmlSerializer helpers; T must be a public type with a parameterless constructor for
    /// XmlSerializer.
    /// </summary>
    public class XMLManagement<T> 
    {
        /// <summary>
        /// Overrides the root element name with rootAttribute, so XML whose root differs from T's
        /// declared root can still be read from a string.
        /// </summary>
        public static T ConvertStringXMLToObject(string xml, string rootAttribute)
        {
            T value = default(T);
            using (var stringReader = new StringReader(xml))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T), new XmlRootAttribute(rootAttribute));

                value = (T)serializer.Deserialize(stringReader);

            }
            return value;
        }

        /// <summary>
        /// Reads the file as UTF-8 and either returns the deserialized object or throws a wrapping
        /// Exception. Missing files or folders get a "Could not find" message; any other failure
        /// gets one that includes the inner message.
        /// </summary>
        public static T ReadFromXML(String iPath)
        {
            T value = default(T);
            try
            {
                using (StreamReader reader = new StreamReader(iPath, System.Text.Encoding.UTF8))
                {
                    XmlSerializer mapReader = new XmlSerializer(typeof(T));
                    value = (T)mapReader.Deserialize(reader);
                    
                }
            }
            catch (FileNotFoundException e)
            {
                throw new Exception("Could not find : " + iPath, e);
            }
            catch (DirectoryNotFoundException e)
            {
                throw new Exception("Could not find : " + iPath, e);
            }
            catch (Exception e)
            {
                throw new Exception("Could not read XML file : " + iPath + "\n" + e.Message, e);
            }

            return value;
        }


        /// <summary>
        /// Overwrites the file as UTF-8. Failures are logged rather than thrown, so callers get no
        /// signal that the save failed.
        /// </summary>
        public static void SaveToXML(string iPath, T val)
        {
            try
            {
                System.IO.StreamWriter objStream = new System.IO.StreamWriter(iPath, false, System.Text.Encoding.UTF8);
                XmlSerializer mapWrite = new XmlSerializer(typeof(T));
                mapWrite.Serialize(objStream, val);
                objStream.Close();
            }
            catch (Exception exc)
            {
                LoggingManager.log.Error("Could not save XML file : " + iPath + "\n" + exc.Message, exc);
            }
        }
    }
    /// <summary>
    /// One call button: an ordered list of contacts tried in turn, the first carrying the button's
    /// label and image.
    /// </summary>
    public class ButtonVideoContactWrapper
    {
        public List<VideoContact> CascadeVideoContacts
        {
            get; set;
        }
    }

    public class LicenseManager
    {
        /// <summary>
        /// Status codes compared with LexActivator return values; any other nonzero code is treated
        /// as not activated.
        /// </summary>
        private const int LicenseOk = 0;
        private const int LicenseExpired = 20;
        private const int LicenseSuspended = 21;
        private const int LicenseGracePeriodOver = 22;

        private static string recoveryURL = "http://recovery.vendor.example/recovery.txt";
        private static string recoveryText = "YOUR_RECOVERY_TEXT";

        /// <summary>
        /// Returns true only when the downloaded text equals recoveryText exactly, which is
        /// case-sensitive. A different reply or any exception, such as a network failure, gives
        /// false.
        /// </summary>
        public static bool checkIsRecoveryFileExist()
        {
            bool isRecoveryNeeded = true;
            try
            {
                using (WebClient wc = new WebClient())
                {
                    if (wc.DownloadString(recoveryURL).Equals(recoveryText))
                    {
                        isRecoveryNeeded = true;
                    }
                    else
                    {
                        isRecoveryNeeded = false;
                    }

                } 

            }
            catch
            {
                isRecoveryNeeded = false;
            }
            return isRecoveryNeeded;
        }
        
        /// <summary>
        /// Product file and ID must be set before the key and genuineness can be queried. The
        /// tuple's bool is true only for LicenseOk. Expired, suspended and grace-over states are
        /// reported with the key; exceptions become a false result carrying the exception text.
        /// </summary>
        public static Tuple<bool,string> verifyActivation(string ProductName, string ProductID, string LicenseProductDatPath)
        {

            try
            {
                LexActivator.SetProductFile(LicenseProductDatPath);
                LexActivator.SetProductId(ProductID, LexActivator.PermissionFlags.LA_USER);
                
                string licenseKey = LexActivator.GetLicenseKey();
                int lexReturnState;
                lexReturnState = LexActivator.IsLicenseGenuine();
                if (lexReturnState == LicenseOk)
                {
                    return Tuple.Create<bool, string>(true,"Product Genuine : "+licenseKey );
                }
                else if (lexReturnState == LicenseExpired ||
                    lexReturnState == LicenseSuspended ||
                    lexReturnState == LicenseGracePeriodOver)
                {
                    return Tuple.Create<bool, string>(false, "Product is genuinely activated, but license validity has status = " + lexReturnState+ ", LicenseKey = "+licenseKey);
                }
                else
                {
                    return Tuple.Create<bool, string>(false, "Product is not activated!, status code :" + lexReturnState);
                }
            }
            catch (LexActivatorException le)
            {
                return Tuple.Create<bool, string>(false, "Error veryfying license, status code :" + le);
            }
            catch (Exception ex)
            {
                return Tuple.Create<bool, string>(false, "Error veryfying license, status code :" + ex);
            }

        }

        /// <summary>
        /// Configures LexActivator, sets the key and records the host name as activation metadata,
        /// then activates. Expired and suspended get specific messages; other failures report the
        /// raw status.
        /// </summary>
        public static Tuple<bool, string> activateProductKey(string licenseKey, string LicenseProductDatPath, string ProductID)
        {
            try
            {
                LexActivator.SetProductFile(LicenseProductDatPath);
                LexActivator.SetProductId(ProductID, LexActivator.PermissionFlags.LA_USER);
                LexActivator.SetLicenseKey(licenseKey);
                LexActivator.SetActivationMetadata("COMPUTER_NAME", System.Net.Dns.GetHostName());
                int lexReturnState = LexActivator.ActivateLicense();
                if (lexReturnState == LicenseOk)
                {
                    return Tuple.Create<bool,string>(true,"License key is activated now : "+licenseKey);
                }
                else
                {
                    if(lexReturnState== LicenseExpired)
                        return Tuple.Create<bool, string>(false, "License already expired!");
                    if (lexReturnState == LicenseSuspended)
                        return Tuple.Create<bool, string>(false, "License already suspended!");

                    return Tuple.Create<bool, string>(false, "Error activating new license, status code: " + lexReturnState);
                }
            }
            catch (LexActivatorException le)
            {
                return Tuple.Create<bool, string>(false, "Error activating new license, status code :" + le);
            }
            catch (Exception ex)
            {
                return Tuple.Create<bool, string>(false, "Error activating new license, status code :" + ex);
            }

        }

        /// <summary>
        /// Does not call SetProductFile or SetProductId itself, so it depends on verifyActivation
        /// or activateProductKey having configured LexActivator first. A successful value is
        /// returned lower-cased.
        /// </summary>
        public static Tuple<bool,string> GetCustomFieldValue(string CustomFieldCode)
        {
            try
            {
                string customFieldValue = LexActivator.GetLicenseMetadata(CustomFieldCode);
                return Tuple.Create<bool, string>(true, customFieldValue.ToLower());
            }
            catch (LexActivatorException le)
            {
                return Tuple.Create<bool, string>(false, "Could not get metadata: " + CustomFieldCode + ", Error Code: " + le);
            }
            catch (Exception ex)
            {
                return Tuple.Create<bool, string>(false, "Could not get metadata: " + CustomFieldCode + ", Error Code: " + ex);
            }
        }
    }

    /// <summary>
    /// ICommand backed by two optional delegates set from outside; with neither set it is always
    /// enabled and does nothing.
    /// </summary>
    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public bool CanExecute(object parameter)
        {
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);
            return true;// if there is no can execute default to true
        }

        /// <summary>
        /// Routed to CommandManager.RequerySuggested, so WPF re-evaluates CanExecute on its own
        /// input events instead of the command raising the event.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }
    }

    /// <summary>
    /// Turns a string into an absolute Uri; as a MarkupExtension it can be used inline in XAML
    /// without declaring a resource.
    /// </summary>
    [ValueConversion(typeof(string), typeof(Uri))]
    public class StringToURIConverter : MarkupExtension, System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// CodeBase is a file URI; its path is unescaped, so %20 becomes a space, before taking the
        /// folder.
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                UriBuilder uri = new UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return System.IO.Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Returns this same instance as the converter wherever the extension is used.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                string input = value as string;

                // Drops one leading slash or backslash, so "/images/a.png" becomes "images/a.png"
                // and is resolved against the assembly folder.
                if (input.StartsWith(@"\") || input.StartsWith(@"/"))
                {
                    input = input.Substring(1);
                }

                try
                {
                    Uri uri = null;

                    // "C:\pics\a.png" becomes a Uri directly; "images\a.png" becomes a Uri under
                    // AssemblyDirectory.
                    if (System.IO.Path.IsPathRooted(input))
                    {
                        uri = new Uri(input);
                    }
                    else
                    {
                        input = System.IO.Path.Combine(AssemblyDirectory, input);
                        uri = new Uri(input);
                    }

                    return uri;
                }
                catch (Exception ex)
                {
                    LoggingManager.log.Error("Cannot convert string to uri :" + input + " : " + ex.Message);
                }
            }

            // Reached for non-string input or after a logged conversion failure.
            return null;
        }

        /// <summary>
        /// One-way only: converting back always yields null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
