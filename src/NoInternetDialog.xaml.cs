/*
 * A MahApps Metro dialog that shows a no-internet message, replacing its XAML text only when
 * non-null text is passed.
 */
using MahApps.Metro.Controls.Dialogs;
using System.Windows.Controls;

namespace HelloDoor
{
    /// <summary>
    /// Interaction logic for NoInternetDialog.xaml
    /// </summary>
    public partial class NoInternetDialog : BaseMetroDialog
    {
        public NoInternetDialog(string NoInternetText)
        {
            InitializeComponent();
            if (NoInternetText != null)
                NoInternetTextInfo.Text = NoInternetText;
        }
    }
}
