using System.Windows;

namespace MyPageEditor
{
    /// <summary>
    /// Application subclass; WPF starts the desktop tool through this type.
    /// </summary>
    public partial class App : Application
    {
    }
}
