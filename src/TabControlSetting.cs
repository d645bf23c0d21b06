/*
 * Holds tab-view display settings: color codes, font sizes, a per-row button limit and a margin,
 * all stored as strings or integers with no checks on their values. Setting a property notifies no
 * one; a caller must invoke OnPropertyChanged with the property name for subscribers of
 * PropertyChanged to learn of the change.
 */
using System.ComponentModel;

namespace HelloDoor
{
    public class TabControlSetting : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        //  Method refers to variables dynamically via its name
        public void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and the call simply returns.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region TabBackgroundControl
        public string OutsideBGColorCode { get; set; }
        public int MaximumButtonsPerRow { get; set; }
        public string ContentBGColorCode { get; set; }

        public string HeaderFreeTextColorCode { get; set; }
        public string ScrollingFreeTextColorCode { get; set; }
        public string TabBGColorCode { get; set; }
        public string HeaderBGColorCode { get; set; }
        public int HeaderFreeTextFontSize { get; set; }
        public int ScrollingFreeTextFontSize { get; set; }

        public int TabButtonFontSize { get; set; }

        public int ContactButtonHeaderFontSize { get; set; }
        public int ContactButtonDetailFontSize { get; set; }

        public string GroupMargin { get; set; }

        #endregion
    }
}
