/*
 * Patient list page. The constructor opens the patient database once, and every search, add,
 * modify or delete then calls refresh so the list and the count shown come from the database
 * again. Selecting a row copies its fields into the edit boxes, and Add and Modify read those
 * boxes back. Import opens the selected patient's own therapy database, feeds it each chosen file
 * and then reports its statsImport counts. Open hands the selected patient to a new DaysSummary
 * page through Switcher.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace ValvaTec
{
    /// <summary>
    /// Interaction logic for Patients.xaml
    /// </summary>
    public partial class Patients : System.Windows.Controls.UserControl
    {
        private DBpatients dbp;

        public Patients()
        {
            InitializeComponent();
            dbp = new DBpatients();
            // The database must be open before refresh, which runs its first query here.
            dbp.Open();
            refresh();
        }

        private void refresh()
        {
            // Search fills listPatients through the ref argument, using the current search text as
            // given, including an empty one.
            dbp.Search(txtSearch.Text, ref listPatients);
            strCount.Text = "Patients: " + dbp.Count();
        }

        private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            refresh();
        }

        private void listPatients_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when no row is selected, and then the edit boxes keep their
            // current text.
            var p = (ListPatItem)listPatients.SelectedItem;
            if (p != null)
            {
                txtName.Text = p.patName;
                txtSurname.Text = p.patSurname;
                txtBirthDate.Text = p.patBirthDate;
                txtBirthPlace.Text = p.patBirthPlace;
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            // Takes whatever the edit boxes hold, which may still be the last selected patient's
            // data.
            dbp.Add(txtName.Text, txtSurname.Text, txtBirthDate.Text, txtBirthPlace.Text);
            refresh();
        }

        private void Modify_Click(object sender, RoutedEventArgs e)
        {
            var p = (ListPatItem)listPatients.SelectedItem;
            if (p != null)
            {
                dbp.Modify(p.Id, txtName.Text, txtSurname.Text, txtBirthDate.Text, txtBirthPlace.Text);
                refresh();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var p = (ListPatItem)listPatients.SelectedItem;
            if (p != null)
            {
                // Yes removes the patient with Delete, No only flags the record with SetDeleted,
                // and Cancel changes nothing, though the list is refreshed in every case.
                MessageBoxResult res = MessageBox.Show("Delete the patient's therapy data too?", "Delete patient", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (res == MessageBoxResult.Yes)
                    dbp.Delete(p.Id);
                else if (res == MessageBoxResult.No)
                    dbp.SetDeleted(p.Id);
                refresh();
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var p = (ListPatItem)listPatients.SelectedItem;
            if (p != null)
            {
                OpenFileDialog dlg = new OpenFileDialog { Multiselect = true };
                if (dlg.ShowDialog() == true)
                {
                    DBtherapies dbt = new DBtherapies();
                    // If the therapy database fails to open, no file is imported and no message is
                    // shown.
                    if (dbt.Open(p.patDBName, false))
                    {
                        foreach (string file in dlg.FileNames)
                            dbt.AddFile(file);
                        dbt.Close();
                        // The statistics are read after Close, once every chosen file has gone
                        // through AddFile.
                        ImportStatistics st = dbt.statsImport;
                        MessageBox.Show(string.Format("CA imported: {0}, skipped: {1}, errors: {2}\nFA imported: {3}, skipped: {4}, errors: {5}",
                            st.ca_imported, st.ca_skipped, st.ca_errors, st.fa_imported, st.fa_skipped, st.fa_errors), "Import");
                    }
                }
            }
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var p = (ListPatItem)listPatients.SelectedItem;
            if (p != null)
            {
                Switcher.Switch(new DaysSummary(p));
            }
        }
    }
}
