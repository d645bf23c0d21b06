// Stand-in for the MahApps.Metro WPF control library, which no registry here serves: only the
// dialog base that NoInternetDialog derives from, as a plain content control.
using System.Windows.Controls;

namespace MahApps.Metro.Controls.Dialogs
{
    public class BaseMetroDialog : ContentControl
    {
    }
}
