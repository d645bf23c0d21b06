/*
 * Tests the readers of the three look files, the directory-lookup exception list and the file
 * watcher, each on files in the shared data folder. The look readers run first with their files
 * deleted and then on hand-written files, which shows the values they fall back to and which text
 * they trim, ignore or replace by a default. The exception list is checked with its file absent
 * and with a list of addresses. The watcher test creates its file before watching, so only the
 * later append is a change.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace HelloDoor.Tests
{
    public class LookAndDataFileTests
    {
        [Fact]
        public void ShippedLookFilesAreCopiedOnFirstRunAndFilledWithDefaults()
        {
            // Deleting the files puts the readers in the first-run state.
            foreach (string file in new[] { "Interface.xml", "TabInterface.xml", "DirectoryInterface.xml" })
                File.Delete(DataFolder.File(file));

            ControlSetting main = new InterfaceManager("Interface.xml").Read();
            TabControlSetting tab = new TabInterfaceManager("TabInterface.xml").Read();
            DirectoryControlSetting directory = new DirectoryInterfaceManager("DirectoryInterface.xml").Read();

            // The main look keeps ScrollbarWidth as text, while the directory look reads its width
            // as a number.
            Assert.Equal("30", main.ScrollbarWidth);
            Assert.Equal("white", main.MainBGColorCode);
            Assert.Equal(0, main.MaximumButtonsPerRow);
            Assert.Equal(ButtonLayOutEnum.DEFAULT, main.buttonLayOutEnum);
            Assert.Equal(30, main.ButtonContactFontSize);
            Assert.Equal(0, tab.MaximumButtonsPerRow);
            Assert.Equal(new[] { 30, 30, 30, 30, 30 }, new[] { tab.HeaderFreeTextFontSize, tab.ScrollingFreeTextFontSize, tab.TabButtonFontSize, tab.ContactButtonHeaderFontSize, tab.ContactButtonDetailFontSize });
            Assert.Equal("10", tab.GroupMargin);
            Assert.Equal("white", directory.MainBGColorCode);
            Assert.Equal(new[] { 30, 30, 30, 30 }, new[] { directory.ScrollbarWidth, directory.TopListButtonFontSize, directory.BottomListButtonHeaderFontSize, directory.BottomListButtonDetailFontSize });
        }

        [Fact]
        public void LookFilesGiveTheirOwnValues()
        {
            // The values carry stray spaces and odd case (" 12 ", " Small "), and
            // ButtonContactFontSize is 0, to show trimming, case-blind layout names and that zero
            // is replaced by the default 30.
            DataFolder.Write("Interface.xml", "<root><ScrollingTextColorCode>red</ScrollingTextColorCode><TopBarColorCode>blue</TopBarColorCode><ScrollbarWidth> 12 </ScrollbarWidth>" +
                "<MainBGColorCode>black</MainBGColorCode><MaximumButtonsPerRow>4</MaximumButtonsPerRow><ButtonLayout> Small </ButtonLayout><ButtonContactFontSize>0</ButtonContactFontSize></root>");
            DataFolder.Write("DirectoryInterface.xml", "<root><ScrollingTextColorCode>red</ScrollingTextColorCode><TopBarColorCode>blue</TopBarColorCode><ScrollbarWidth>12</ScrollbarWidth>" +
                "<TopListButtonFontSize>x</TopListButtonFontSize><TopListButtonForeground>a</TopListButtonForeground><TopListButtonBackground>b</TopListButtonBackground><TopListButtonContentBackground>c</TopListButtonContentBackground>" +
                "<BottomListButtonHeaderFontSize>20</BottomListButtonHeaderFontSize><BottomListButtonForeground>d</BottomListButtonForeground><BottomListButtonBackground>e</BottomListButtonBackground><BottomListButtonContentBackground>f</BottomListButtonContentBackground></root>");

            ControlSetting main = new InterfaceManager("Interface.xml").Read();
            DirectoryControlSetting directory = new DirectoryInterfaceManager("DirectoryInterface.xml").Read();

            Assert.Equal("12", main.ScrollbarWidth);
            Assert.Equal("black", main.MainBGColorCode);
            Assert.Equal(4, main.MaximumButtonsPerRow);
            Assert.Equal(ButtonLayOutEnum.SMALL, main.buttonLayOutEnum);
            Assert.Equal(30, main.ButtonContactFontSize);
            Assert.Equal(12, directory.ScrollbarWidth);
            // The font size "x" is not a number, so the default 30 is used.
            Assert.Equal(30, directory.TopListButtonFontSize);
            Assert.Equal(20, directory.BottomListButtonHeaderFontSize);
            Assert.Equal("f", directory.BottomListButtonContentBackground);

            // Empty elements and a layout of "large" give the DEFAULT layout.
            DataFolder.Write("Interface.xml", "<root><ScrollingTextColorCode /><TopBarColorCode /><ScrollbarWidth /><ButtonLayout>large</ButtonLayout></root>");
            Assert.Equal(ButtonLayOutEnum.DEFAULT, new InterfaceManager("Interface.xml").Read().buttonLayOutEnum);
        }

        [Fact]
        public void DirectoryLookupExceptionListMatchesWholeAddressesInTheirCase()
        {
            File.Delete(DataFolder.File("DirectoryLookupExceptions.txt"));
            // With the file absent, no address is in the list.
            Assert.False(new DirectoryLookupManager().isAddressInExceptionList("reception@example.com"));

            DataFolder.Write("DirectoryLookupExceptions.txt", "reception@example.com\n\nboss@example.com\n");
            var lookup = new DirectoryLookupManager();

            // Matching is exact: case counts, the query is not trimmed, and the start of an
            // address alone does not match.
            Assert.True(lookup.isAddressInExceptionList("reception@example.com"));
            Assert.True(lookup.isAddressInExceptionList("boss@example.com"));
            Assert.False(lookup.isAddressInExceptionList("Reception@example.com"));
            Assert.False(lookup.isAddressInExceptionList(" boss@example.com"));
            Assert.False(lookup.isAddressInExceptionList("reception@example"));
        }

        [Fact]
        public void FileWatcherReportsAChangeOfTheWatchedFile()
        {
            // The file exists before the watcher is created, and the handler is attached before
            // watching starts, so only the append below can signal.
            string file = DataFolder.Write("watched.xml", "<root />");
            var changed = new ManualResetEventSlim();
            var watcher = new FileWatcher("watched.xml", false);
            watcher.SettingFileChanged += changed.Set;
            watcher.CreateFileWatcher();

            File.AppendAllText(file, "<!-- changed -->");

            // The event may arrive later than the append, so the test waits up to ten seconds for
            // it.
            Assert.True(changed.Wait(10000));
        }
    }
}
