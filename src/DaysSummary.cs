/*
 * Shows one patient's therapy data and opens that patient's personal database through DBtherapies,
 * using the file name from the ListPatItem. listDays holds per-day summaries. Selecting one day
 * fills listDay with that day's entries, and selecting several shows a CAmultiView built from all
 * selected days. Selecting one entry in listDay shows FAsingleView or CAsingleView according to
 * its type. The date pickers are limited to the first and last recorded dates, the quick-range
 * handlers set both pickers relative to the last date and then reapply the filter, and the back
 * tile closes the database.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
    /// <summary>
    /// Logica di interazione per DaysSummary.xaml
    /// </summary>
    public partial class DaysSummary : System.Windows.Controls.UserControl, ISwitchable
    {
        /// <summary>
        /// Stays open for the whole life of the screen and is passed by ref to the views. Only
        /// tileBack_Click closes it.
        /// </summary>
        private DBtherapies dbt;
        private ListPatItem p;
        /// <summary>
        /// The three views are created once in the constructor and reused; each Fill call reloads
        /// one before it is added to contentData.
        /// </summary>
        private FAsingleView FAsw;
        private CAsingleView CAsw;
        private CAmultiView CAmw;

        public DaysSummary(ListPatItem pat)
        {
            InitializeComponent();
            p = pat;
            FAsw = new FAsingleView();
            CAsw = new CAsingleView();
            CAmw = new CAmultiView();
            dbt = new DBtherapies();
            // If the personal database fails to open, nothing else is filled and both lists stay
            // empty.
            if (dbt.Open(p.patDBName, false))
            {
                int year = 0;
                int month = 0;
                int dayofm = 0;
                strPatient.Text = "";
                // The text is cleared first, then a bold label is followed by surname, name, birth
                // date and birth place.
                strPatient.Inlines.Add(new System.Windows.Documents.Bold(new System.Windows.Documents.Run("Patient: ")));
                strPatient.Inlines.Add(p.patSurname + " " + p.patName + " - " + p.patBirthDate + ", " + p.patBirthPlace);
                // Loads the day list with empty from and to values, the same values filter_apply
                // sends when neither picker has a date.
                dbt.DaysSummary(ref listDays, "", "");
                // First and Last date for filter
                if (dbt.GetFirstLastDate(true, ref year, ref month, ref dayofm))
                {
                    DateFrom.DisplayDateStart = new DateTime(year, month, dayofm);
                    DateTo.DisplayDateStart = new DateTime(year, month, dayofm);
                }
                // year, month and dayofm are reused, so this second call overwrites the first
                // date, which has already been applied to the pickers.
                if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
                {
                    DateFrom.DisplayDateEnd = new DateTime(year, month, dayofm);
                    DateTo.DisplayDateEnd = new DateTime(year, month, dayofm);
                }
            }
        }

        public void UtilizeState(object state)
        {
        }

        /// <summary>
        /// Rebuilds the detail area on every change. No selection hides and empties listDay, one
        /// day loads that day's entries, and more than one day hides listDay and shows CAmw filled
        /// from all selected days.
        /// </summary>
        private void listDays_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            contentData.Children.Clear();
            if (listDays.SelectedItems.Count == 0)
            {
                listDay.Visibility = Visibility.Collapsed;
                listDay.Items.Clear();
            }
            if (listDays.SelectedItems.Count == 1)
            {
                var it = (ListDaysSummaryItem)listDays.SelectedItem;
                if (it != null)
                {
                    listDay.Visibility = Visibility.Visible;
                    // it.dayDate chooses which day DaySummary loads into listDay.
                    dbt.DaySummary(it.dayDate, ref listDay);
                }
            }
            else
            {
                if (listDays.SelectedItems.Count > 1)
                {
                    listDay.Items.Clear();
                    listDay.Visibility = Visibility.Collapsed;
                    CAmw.Fill(ref listDays, ref dbt);
                    contentData.Children.Add(CAmw);
                }
            }
        }

        /// <summary>
        /// Shows the view that matches the selected entry's type, "FA" or "CA". Any other type, and
        /// zero or several selected entries, leave contentData empty.
        /// </summary>
        private void listDay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            contentData.Children.Clear();
            if (listDay.SelectedItems.Count == 1)
            {
                var it = (ListDaySummaryItem)listDay.SelectedItem;
                if (it != null)
                {
                    if (it.type == "FA")
                    {
                        FAsw.Fill(it.id, ref dbt);
                        contentData.Children.Add(FAsw);
                    }
                    else if (it.type == "CA")
                    {
                        CAsw.Fill(it.id, ref dbt);
                        contentData.Children.Add(CAsw);
                    }
                }
            }
        }

        /// <summary>
        /// Dates go out as zero-padded yyyy-MM-dd text, so month 3 and day 5 give "-03-05" at the
        /// end. A picker with no date sends an empty string.
        /// </summary>
        private void filter_apply()
        {
            string from = "";
            string to = "";
            if (DateFrom.SelectedDate.HasValue)
            {
                from = DateFrom.SelectedDate.Value.ToString("yyyy-MM-dd");
            }
            if (DateTo.SelectedDate.HasValue)
            {
                to = DateTo.SelectedDate.Value.ToString("yyyy-MM-dd");
            }
            dbt.DaysSummary(ref listDays, from, to);
        }

        private void Hyperlink_Filter_Click(object sender, RoutedEventArgs e)
        {
            filter_apply();
        }

        /// <summary>
        /// Drops the views, closes the patient database and returns to the home screen. dbt is null
        /// afterwards, so none of this screen's handlers that use dbt can run again.
        /// </summary>
        private void tileBack_Click(object sender, RoutedEventArgs e)
        {
            FAsw = null;
            CAsw = null;
            dbt.Close();
            dbt = null;
            Switcher.Home();
        }

        /// <summary>
        /// Sets To to the last recorded date and From to 7 days earlier, so a last date on the 10th
        /// gives From on the 3rd. Nothing changes if no last date is found.
        /// </summary>
        private void Select_7days_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int year = 0;
            int month = 0;
            int dayofm = 0;
            if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
            {
                DateTime Last = new DateTime(year, month, dayofm);
                DateTo.SelectedDate = Last;
                DateFrom.SelectedDate = Last.AddDays(-7);
                filter_apply();
            }
        }

        /// <summary>
        /// Goes back one calendar month, not 30 days. AddMonths clamps the day, so a last date of
        /// 31 March gives From on 28 or 29 February.
        /// </summary>
        private void Select_30days_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int year = 0;
            int month = 0;
            int dayofm = 0;
            if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
            {
                DateTime Last = new DateTime(year, month, dayofm);
                DateTo.SelectedDate = Last;
                DateFrom.SelectedDate = Last.AddMonths(-1);
                filter_apply();
            }
        }

        /// <summary>
        /// Goes back six calendar months with the same clamping, so 31 August gives 28 or 29
        /// February.
        /// </summary>
        private void Select_6months_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int year = 0;
            int month = 0;
            int dayofm = 0;
            if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
            {
                DateTime Last = new DateTime(year, month, dayofm);
                DateTo.SelectedDate = Last;
                DateFrom.SelectedDate = Last.AddMonths(-6);
                filter_apply();
            }
        }

        /// <summary>
        /// Goes back one calendar year; a last date of 29 February gives From on 28 February.
        /// </summary>
        private void Select_lastyear_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int year = 0;
            int month = 0;
            int dayofm = 0;
            if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
            {
                DateTime Last = new DateTime(year, month, dayofm);
                DateTo.SelectedDate = Last;
                DateFrom.SelectedDate = Last.AddYears(-1);
                filter_apply();
            }
        }

        /// <summary>
        /// Uses the first date for From and the last date for To. The filter is applied only when
        /// both dates are found.
        /// </summary>
        private void Select_all_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            int year = 0;
            int month = 0;
            int dayofm = 0;
            if (dbt.GetFirstLastDate(true, ref year, ref month, ref dayofm))
            {
                DateFrom.SelectedDate = new DateTime(year, month, dayofm);
                if (dbt.GetFirstLastDate(false, ref year, ref month, ref dayofm))
                {
                    DateTo.SelectedDate = new DateTime(year, month, dayofm);
                    filter_apply();
                }
            }
        }

        /// <summary>
        /// SelectAll raises listDays_SelectionChanged, which shows the multi-day view when the list
        /// holds more than one day.
        /// </summary>
        private void Select_alldays_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            listDays.SelectAll();
        }

        private void Select_nonedays_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            listDays.UnselectAll();
        }
    }
}
