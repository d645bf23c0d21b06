/*
 * Holds display settings for a directory view as plain strings and integers: color codes and font
 * sizes for a scrolling text, a top list button and a bottom list button, plus a scrollbar width
 * and a main background color. The auto-properties below never raise PropertyChanged themselves,
 * so listeners hear of a change only when a caller invokes OnPropertyChanged with the property's
 * name.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace HelloDoor
{
    public class DirectoryControlSetting : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        //  Method refers to variables dynamically via its name
        public void OnPropertyChanged(string propertyName)
        {
            // When no handler is subscribed the event is null, so the raise is skipped and calling
            // this method with no listeners does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Scrolling Text
        public string ScrollingTextColorCode { get; set; }
        #endregion

        #region Top List Button
        public string TopBarColorCode { get; set; }
        public int ScrollbarWidth { get; set; }
        public string MainBGColorCode { get; set; }
        public int TopListButtonFontSize { get; set; }
        public string TopListButtonForeground { get; set; }
        public string TopListButtonBackground { get; set; }
        public string TopListButtonContentBackground { get; set; }
        #endregion

        #region Bottom List Button
        public int BottomListButtonHeaderFontSize { get; set; }
        public int BottomListButtonDetailFontSize { get; set; }
        public string BottomListButtonForeground { get; set; }
        public string BottomListButtonBackground { get; set; }
        public string BottomListButtonContentBackground { get; set; }
        #endregion
    }
}
