/*
 * Loads the directory screen's display settings from an XML file into a DirectoryControlSetting.
 * The constructor only stores a path. Read resolves that path through the base class's
 * getSettingDir, loads the document and copies each root child's trimmed text into the matching
 * property. Colour elements other than MainBGColorCode are read without a null check, so they must
 * be present. The font sizes and ScrollbarWidth fall back to 30.
 */
using System.Xml.Linq;

namespace HelloDoor
{
    public class DirectoryInterfaceManager : SettingsManager
    {
        private string interfacePath;

        public DirectoryInterfaceManager(string InterfacePath)
        {
            this.interfacePath = InterfacePath;
        }

        private string getSettingDir()
        {
            return getSettingDir(this.interfacePath);
        }

        public DirectoryControlSetting Read()
        {
            var ctrlSett = new DirectoryControlSetting();
            // Each call replaces interfacePath with the resolved value, and a later call passes
            // that value back into getSettingDir.
            this.interfacePath = getSettingDir();
            var xdoc = XDocument.Load(this.interfacePath);
            var valStr = xdoc.Root.Element("ScrollingTextColorCode");
            ctrlSett.ScrollingTextColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("TopBarColorCode");
            ctrlSett.TopBarColorCode = valStr.Value.Trim();
            int valInt = 0;
            // TryParse leaves valInt at 0 when the element is missing (null text) or not an
            // integer. So no element, "abc" or "0" all give 30 below, while "12" gives 12.
            int.TryParse(xdoc.Root.Element("ScrollbarWidth")?.Value.Trim(), out valInt);
            ctrlSett.ScrollbarWidth = valInt != 0 ? valInt : 30;
            var valString = xdoc.Root.Element("MainBGColorCode");
            // MainBGColorCode is optional, and without it the background is "white".
            ctrlSett.MainBGColorCode = valString == null ? "white" : valString.Value.Trim();
            valInt = 0;
            valString = xdoc.Root.Element("TopListButtonFontSize");
            int.TryParse(valString?.Value.Trim(), out valInt);
            ctrlSett.TopListButtonFontSize = valInt != 0 ? valInt : 30;
            valString = xdoc.Root.Element("TopListButtonForeground");
            ctrlSett.TopListButtonForeground = valString.Value.Trim();
            valString = xdoc.Root.Element("TopListButtonBackground");
            ctrlSett.TopListButtonBackground = valString.Value.Trim();
            valString = xdoc.Root.Element("TopListButtonContentBackground");
            ctrlSett.TopListButtonContentBackground = valString.Value.Trim();
            valInt = 0;
            valString = xdoc.Root.Element("BottomListButtonHeaderFontSize");
            int.TryParse(valString?.Value.Trim(), out valInt);
            ctrlSett.BottomListButtonHeaderFontSize = valInt != 0 ? valInt : 30;
            valInt = 0;
            valString = xdoc.Root.Element("BottomListButtonDetailFontSize");
            int.TryParse(valString?.Value.Trim(), out valInt);
            ctrlSett.BottomListButtonDetailFontSize = valInt != 0 ? valInt : 30;
            valString = xdoc.Root.Element("BottomListButtonForeground");
            ctrlSett.BottomListButtonForeground = valString.Value.Trim();
            valString = xdoc.Root.Element("BottomListButtonBackground");
            ctrlSett.BottomListButtonBackground = valString.Value.Trim();
            valString = xdoc.Root.Element("BottomListButtonContentBackground");
            ctrlSett.BottomListButtonContentBackground = valString.Value.Trim();
            return ctrlSett;
        }
    }
}
