/*
 * Creates the one application window, puts the patient page into it through Switcher, then runs
 * the WPF loop on that window.
 */
using System;
using System.Windows;

namespace ValvaTec
{
    public class App : Application
    {
        [STAThread]
        public static void Main()
        {
            App app = new App();
            // Switcher.pageSwitcher must be set before Home, because Switch writes the page into
            // this window's Content.
            Switcher.pageSwitcher = new Window { Title = "ValvaTec", Width = 1024, Height = 700 };
            Switcher.Home();
            app.Run(Switcher.pageSwitcher);
        }
    }
}
