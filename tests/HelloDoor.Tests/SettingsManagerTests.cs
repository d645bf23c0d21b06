/*
 * Checks SettingsManager.Read against settings.xml files written into the shared data folder. Most
 * tests go through ReadTwice, which writes the file, reads it, loads what the first read left on
 * disk and reads again. Each check thus covers both the first read of plain text and the rewritten
 * file, whose secrets carry an AES: prefix yet read back the same. The Layout element picks
 * default, tab or directory mode, and the tests show how each mode fills or clears the contact
 * lists and search flags.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace HelloDoor.Tests
{
    public class SettingsManagerTests
    {
        /// <summary>
        /// Every file shares these parts: a user name padded with spaces, a 45-second timeout, one
        /// relay with two commands and all search flags true; the layout name and its own elements
        /// are slotted in.
        /// </summary>
        private static string Settings(string layout, string layoutElements, string password = "s3cret")
        {
            return "<root><logincredentials username=\" door@example.com \" password=\"" + password + "\" />" +
                "<CallTimeoutInSeconds>45</CallTimeoutInSeconds><bannertext>Hello</bannertext>" +
                "<OpenRelays><OpenRelay><webservice url=\"http://localhost:8080/door1\" /><OpenCommands><opencommand>open</opencommand><opencommand>Open 1</opencommand></OpenCommands></OpenRelay></OpenRelays>" +
                "<ShowKeypad>true</ShowKeypad><ShowSearchDir> TRUE </ShowSearchDir><ShowSearchFavOnly>true</ShowSearchFavOnly><AutoAnswer>true</AutoAnswer>" +
                "<Layout>" + layout + "</Layout>" + layoutElements + "</root>";
        }

        /// <summary>
        /// Two buttons, the first with two addresses, the second with one address and an empty
        /// image path.
        /// </summary>
        private const string Buttons = "<buttonContacts>" +
            "<buttonContact label=\"Reception\" buttonimagepath=\"reception.png\"><sipaddress>first@example.com</sipaddress><sipaddress>second@example.com</sipaddress></buttonContact>" +
            "<buttonContact label=\"Office\" buttonimagepath=\"\"><sipaddress>office@example.com</sipaddress></buttonContact></buttonContacts>";

        /// <summary>
        /// stored is loaded between the reads, so it holds the file as the first read rewrote it,
        /// and the second read must give the same secret values from it.
        /// </summary>
        private static AppSettings ReadTwice(string settings, out XElement stored)
        {
            string file = DataFolder.Write("settings.xml", settings);
            AppSettings first = new SettingsManager().Read();
            stored = XElement.Load(file);
            AppSettings second = new SettingsManager().Read();
            Assert.Equal(first.Password, second.Password);
            Assert.Equal(first.OpenRelays[0].webservice.url, second.OpenRelays[0].webservice.url);
            return second;
        }

        [Fact]
        public void Read_EncryptsPlainSecretsInTheFileAndReadsTheSettingsBack()
        {
            XElement stored;
            AppSettings settings = ReadTwice(Settings("Default", Buttons), out stored);

            // The padded user name is trimmed, and with no Windows user name in the file, that
            // name equals the user name.
            Assert.Equal("door@example.com", settings.Username);
            Assert.Equal("door@example.com", settings.WindowsUsername);
            Assert.Equal("s3cret", settings.Password);
            // The password and the relay URL are written back with an AES: prefix, and the plain
            // password appears nowhere in the file.
            Assert.StartsWith("AES:", stored.Element("logincredentials").Attribute("password").Value);
            Assert.Equal("http://localhost:8080/door1", settings.OpenRelays.Single().webservice.url);
            Assert.StartsWith("AES:", stored.Descendants("webservice").Single().Attribute("url").Value);
            Assert.DoesNotContain("s3cret", stored.ToString());
            Assert.Equal(new[] { "open", "Open 1" }, settings.OpenRelays[0].OpenCommands);
            // 45 seconds become 45000 milliseconds.
            Assert.Equal(45000, settings.CallTimeoutInMilliSeconds);
            Assert.Equal("Hello", settings.BannerText);
            // " TRUE " counts as true, so flags are trimmed and read ignoring case.
            Assert.True(settings.ShowKeypad && settings.ShowSearchDir && settings.ShowSearchFavOnly && settings.AutoAnswer);
            // The file names no video option, and both video flags read false.
            Assert.False(settings.IsVideoCall || settings.ShowRemoteVideo);
            Assert.True(settings.DefaultInterface);
            Assert.False(settings.TabInterface || settings.DirectoryInterface);

            // Each button calls its addresses in turn; only the first carries the label and image,
            // and only the last is marked as the end of the cascade.
            Assert.Equal(2, settings.ContactstoCall.Count);
            var cascade = settings.ContactstoCall[0].CascadeVideoContacts;
            Assert.Equal(new[] { "first@example.com", "second@example.com" }, cascade.Select(c => c.Sipaddress));
            Assert.Equal("Reception", cascade[0].Label);
            Assert.Equal("reception.png", cascade[0].ButtonImagePath);
            Assert.Null(cascade[1].Label);
            Assert.Equal(new[] { false, true }, cascade.Select(c => c.IsLastIndexInCascadeList));
            // A button with a single address is marked last in its cascade.
            Assert.True(settings.ContactstoCall[1].CascadeVideoContacts.Single().IsLastIndexInCascadeList);
        }

        [Fact]
        public void Read_TabLayoutClearsTheSearchFlagsAndKeepsItsTabsThroughTheWriteBack()
        {
            XElement stored;
            AppSettings settings = ReadTwice(Settings("tab", "<TabCenterText>Choose</TabCenterText><TabCategories>" +
                "<TabCategory name=\"Staff\"><buttonContact label=\"Reception\" buttonimagepath=\"r.png\"><sipaddress>first@example.com</sipaddress><sipaddress>second@example.com</sipaddress></buttonContact></TabCategory>" +
                "<TabCategory name=\"Empty\" /></TabCategories>"), out stored);

            Assert.True(settings.TabInterface);
            // The tab layout turns the search flags off though the file sets them true, and builds
            // no ContactstoCall.
            Assert.False(settings.ShowKeypad || settings.ShowSearchDir || settings.ShowSearchFavOnly);
            Assert.Equal("Choose", settings.TabCenterText);
            Assert.Null(settings.ContactstoCall);
            // A category with no buttons is kept.
            Assert.Equal(new[] { "Staff", "Empty" }, settings.TabCategories.Select(t => t.name));
            var button = settings.TabCategories[0].buttonContacts.Single();
            Assert.Equal("Reception", button.label);
            Assert.Equal("r.png", button.buttonimagepath);
            Assert.Equal(new[] { "first@example.com", "second@example.com" }, button.sipaddress);
            // The returned settings come from the second read, so the categories and the center
            // text survive the rewrite.
            Assert.Equal("Choose", stored.Element("TabCenterText").Value);
        }

        [Fact]
        public void Read_DirectoryLayoutTakesBottomContactsFromTheFileOrTheTenant()
        {
            XElement stored;
            AppSettings local = ReadTwice(Settings("directory", "<IsDirectoryContentWebURL>True</IsDirectoryContentWebURL>" +
                "<DirectoryContentAddress> http://localhost/directory </DirectoryContentAddress>" +
                "<IsDirectoryBottomContactSourceLocal>true</IsDirectoryBottomContactSourceLocal><DirectoryBottomContacts><DirectoryBottomContact>" +
                "<sipaddress> desk@example.com </sipaddress><label>Desk</label><detail>Ground floor</detail><buttonimagepath>desk.png</buttonimagepath>" +
                "</DirectoryBottomContact></DirectoryBottomContacts>" + Buttons), out stored);

            Assert.True(local.DirectoryInterface);
            Assert.False(local.ShowKeypad || local.ShowSearchDir || local.ShowSearchFavOnly);
            Assert.True(local.IsDirectoryContentWebURL);
            // The content address is trimmed, and "True" reads as true.
            Assert.Equal("http://localhost/directory", local.DirectoryContentAddress);
            var desk = local.DirectoryBottomContacts.Single();
            Assert.Equal(new[] { "desk@example.com", "Desk", "Ground floor", "desk.png" }, new[] { desk.Sipaddress, desk.Label, desk.Detail, desk.ButtonImagePath });
            // The directory layout still builds ContactstoCall from the buttons, and writes no
            // TabCategories element back.
            Assert.Equal(2, local.ContactstoCall.Count);
            Assert.Null(stored.Element("TabCategories"));

            // Written and read once, without ReadTwice: the bottom contacts come from a tenant
            // instead of the file, and there are no buttons.
            DataFolder.Write("settings.xml", Settings("directory", "<IsDirectoryContentWebURL>false</IsDirectoryContentWebURL><DirectoryContentAddress>dir.html</DirectoryContentAddress>" +
                "<IsDirectoryBottomContactSourceLocal>false</IsDirectoryBottomContactSourceLocal><DirectoryTenantID> tenant-1 </DirectoryTenantID>"));
            AppSettings tenant = new SettingsManager().Read();

            // Non-local source: no bottom contacts, the tenant ID trimmed, no AD group name, and
            // an empty rather than null contact list.
            Assert.False(tenant.IsDirectoryContentWebURL);
            Assert.Null(tenant.DirectoryBottomContacts);
            Assert.Equal("tenant-1", tenant.DirectoryTenantID);
            Assert.Null(tenant.DirectoryADGroupName);
            Assert.Empty(tenant.ContactstoCall);
        }

        [Fact]
        public void Read_CopiesTheShippedSettingsOnFirstRun()
        {
            // With settings.xml gone, Read still returns a complete configuration with the values
            // below.
            File.Delete(DataFolder.File("settings.xml"));

            AppSettings settings = new SettingsManager().Read();

            Assert.Equal("doorstation@example.com", settings.Username);
            Assert.Equal("reception@example.com", settings.ContactstoCall.Single().CascadeVideoContacts.Single().Sipaddress);
            Assert.True(settings.IsVideoCall);
        }
    }
}
