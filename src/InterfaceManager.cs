/*
 * Reads the main screen's display settings from an XML file into a ControlSetting, resolving the
 * stored path through the base class's getSettingDir on each Read. Colour codes and ScrollbarWidth
 * are copied as trimmed text without a null check, so those elements must be present.
 * ScrollbarWidth stays a string here. MainBGColorCode defaults to "white".
 */
using System.Xml.Linq;

namespace HelloDoor
{
    public class InterfaceManager : SettingsManager
    {
        private string interfacePath;

        public InterfaceManager(string InterfacePath)
        {
            this.interfacePath = InterfacePath;
        }

        private string getSettingDir()
        {
            return getSettingDir(this.interfacePath);
        }

        public ControlSetting Read()
        {
            var ctrlSett = new ControlSetting();
            this.interfacePath = getSettingDir();
            var xdoc = XDocument.Load(this.interfacePath);
            var valStr = xdoc.Root.Element("ScrollingTextColorCode");
            ctrlSett.ScrollingTextColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("TopBarColorCode");
            ctrlSett.TopBarColorCode = valStr.Value.Trim();
            valStr = xdoc.Root.Element("ScrollbarWidth");
            ctrlSett.ScrollbarWidth = valStr.Value.Trim();
            var valString = xdoc.Root.Element("MainBGColorCode");
            ctrlSett.MainBGColorCode = valString == null ? "white" : valString.Value.Trim();
            int valInt = 0;
            // A missing or unparsable MaximumButtonsPerRow leaves 0, with no fallback, unlike the
            // font size below.
            int.TryParse(xdoc.Root.Element("MaximumButtonsPerRow")?.Value.Trim(), out valInt);
            ctrlSett.MaximumButtonsPerRow = valInt;
            valString = xdoc.Root.Element("ButtonLayout");
            if (valString != null)
            {
                // Only "small", in any letter case, selects SMALL. Any other text, such as
                // "large", gives DEFAULT, as does a missing element.
                switch (valString.Value.Trim().ToLower())
                {
                    case "small":
                        ctrlSett.buttonLayOutEnum = ButtonLayOutEnum.SMALL;
                        break;

                    default:
                        ctrlSett.buttonLayOutEnum = ButtonLayOutEnum.DEFAULT;
                        break;
                }
            }
            else
            {
                ctrlSett.buttonLayOutEnum = ButtonLayOutEnum.DEFAULT;
            }

            valInt = 0;
            int.TryParse(xdoc.Root.Element("ButtonContactFontSize")?.Value.Trim(), out valInt);
            // A missing, unparsable or zero font size becomes 30.
            ctrlSett.ButtonContactFontSize = valInt != 0 ? valInt : 30;
            return ctrlSett;
        }
    }
}
