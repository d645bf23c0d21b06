/*
 * Reads the tabbed screen's display settings from an XML file into a TabControlSetting, resolving
 * the stored path through the base class's getSettingDir each time Read runs. Colour codes,
 * GroupMargin and HeaderBGColorCode are copied as trimmed text without null checks, so those
 * elements must be present. MaximumButtonsPerRow becomes 0 when it is missing or unreadable. Each
 * font size falls back to 30.
 */
using System.Xml.Linq;

namespace HelloDoor
{
    public class TabInterfaceManager : SettingsManager
    {
        private string interfacePath;

        public TabInterfaceManager(string InterfacePath)
        {
            this.interfacePath = InterfacePath;
        }

        private string getSettingDir()
        {
            return getSettingDir(this.interfacePath);
        }

        public TabControlSetting Read()
        {
            var ctrlSett = new TabControlSetting();
            // interfacePath is replaced by the resolved path, and later Read calls pass that path
            // to getSettingDir again.
            this.interfacePath = getSettingDir();
            var xdoc = XDocument.Load(this.interfacePath);
            var valStr = xdoc.Root.Element("OutsideBGColorCode");
            ctrlSett.OutsideBGColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("ContentBGColorCode");
            ctrlSett.ContentBGColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("HeaderFreeTextColorCode");
            ctrlSett.HeaderFreeTextColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("ScrollingFreeTextColorCode");
            ctrlSett.ScrollingFreeTextColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("TabBGColorCode");
            ctrlSett.TabBGColorCode = valStr.Value.Trim();
            int valInt = 0;
            int.TryParse(xdoc.Root.Element("MaximumButtonsPerRow")?.Value.Trim(), out valInt);
            // There is no fallback here, so a missing element gives 0.
            ctrlSett.MaximumButtonsPerRow = valInt;
            valInt = 0;
            int.TryParse(xdoc.Root.Element("HeaderFreeTextFontSize")?.Value.Trim(), out valInt);
            // For example, "18" gives 18, while a missing element, "x" or "0" gives 30.
            ctrlSett.HeaderFreeTextFontSize = valInt != 0 ? valInt : 30;
            valInt = 0;
            int.TryParse(xdoc.Root.Element("ScrollingFreeTextFontSize")?.Value.Trim(), out valInt);
            ctrlSett.ScrollingFreeTextFontSize = valInt != 0 ? valInt : 30;
            valInt = 0;
            int.TryParse(xdoc.Root.Element("TabButtonFontSize")?.Value.Trim(), out valInt);
            ctrlSett.TabButtonFontSize = valInt != 0 ? valInt : 30;
            valInt = 0;
            int.TryParse(xdoc.Root.Element("ContactButtonHeaderFontSize")?.Value.Trim(), out valInt);
            ctrlSett.ContactButtonHeaderFontSize = valInt != 0 ? valInt : 30;
            valInt = 0;
            int.TryParse(xdoc.Root.Element("ContactButtonDetailFontSize")?.Value.Trim(), out valInt);
            ctrlSett.ContactButtonDetailFontSize = valInt != 0 ? valInt : 30;
            valStr = xdoc.Root.Element("GroupMargin");
            // GroupMargin is kept as the raw trimmed string.
            ctrlSett.GroupMargin = valStr.Value.Trim();
            valStr = xdoc.Root.Element("HeaderBGColorCode");
            ctrlSett.HeaderBGColorCode = valStr.Value.Trim();

            return ctrlSett;
        }
    }
}
