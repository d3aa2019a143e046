// Stand-in for MahApps.Metro's FlipView (package MahApps.Metro, not served here).
// It shows one of its items at a time and lets the user switch between them, as a TabControl does.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// No BannerText or flip buttons here, unlike MahApps.Metro's FlipView.
    /// </summary>
    public class FlipView : TabControl
    {
    }
}
