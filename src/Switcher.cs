/*
 * Holds the single application window and shows one page at a time by replacing its content. Home
 * reuses one cached Patients page.
 */
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
    public static class Switcher
    {
        public static Window pageSwitcher;
        private static Patients home;

        public static void Home()
        {
            // The Patients page is built once and kept, so its database stays open and its state
            // remains when the user returns home.
            if (home == null)
                home = new Patients();
            Switch(home);
        }

        public static void Switch(UserControl newPage)
        {
            pageSwitcher.Content = newPage;
        }
    }
}
