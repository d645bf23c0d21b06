using System.ComponentModel;

namespace HelloDoor
{
    public enum ButtonLayOutEnum
    {
        DEFAULT,
        SMALL
    }

    /// <summary>
    /// The main look settings, read by InterfaceManager. As in DirectoryControlSetting, setters
    /// raise nothing; callers pass the property name to OnPropertyChanged.
    /// </summary>
    public class ControlSetting : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        public string ScrollingTextColorCode { get; set; }
        public string TopBarColorCode { get; set; }
        public string ScrollbarWidth { get; set; }
        public string MainBGColorCode { get; set; }
        public int MaximumButtonsPerRow { get; set; }
        public ButtonLayOutEnum buttonLayOutEnum { get; set; }
        public int ButtonContactFontSize { get; set; }
    }
}
