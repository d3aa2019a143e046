/*
 * Drives DBpatients through add, modify, hide and delete, and checks each step both through its
 * own Count and by reading the patients table of kdm.db directly with SQLite.
 */
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace ValvaTec.Tests
{
    public class PatientsTests
    {
        /// <summary>
        /// Returns the first two columns of each row as strings, opening its own connection to
        /// kdm.db in the data folder.
        /// </summary>
        static List<string[]> Rows(string sql)
        {
            var rows = new List<string[]>();
            using (var conn = new SQLiteConnection("Data Source=\"" + LogFiles.DataPath("kdm.db") + "\";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(sql, conn))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                        rows.Add(new[] { r[0].ToString(), r[1].ToString() });
            }
            return rows;
        }

        [Fact]
        public void AddModifyHideAndDeletePatients()
        {
            var dbp = new DBpatients();
            dbp.Open();
            Assert.True(dbp.Add("Anna", "Rossi", "1950-01-02", "Milano"));
            Assert.True(dbp.Add("Luca", "Bianchi", "1960-03-04", "Roma"));
            Assert.Equal("2", dbp.Count());

            // Each row's dbname names a therapy database that Add created, and that database must
            // open at version 3.
            var patients = Rows("SELECT id, dbname FROM patients ORDER BY id;");
            foreach (var p in patients)
            {
                var dbt = new DBtherapies();
                uint ver = 0;
                Assert.True(dbt.Open(p[1], false));
                Assert.True(dbt.DBversion(ref ver));
                Assert.Equal(3u, ver);
                dbt.Close();
            }

            Assert.True(dbp.Modify(patients[0][0], "Anna Maria", "Verdi", "1950-01-03", "Pavia"));
            Assert.Equal(new[] { "Anna Maria", "Verdi" }, Rows("SELECT name, surname FROM patients WHERE id=" + patients[0][0] + ";")[0]);

            // Hiding a patient lowers Count but keeps its database file.
            dbp.SetDeleted(patients[0][0]);
            Assert.Equal("1", dbp.Count());
            Assert.True(File.Exists(LogFiles.DataPath(patients[0][1])));

            // Delete removes both the row and the file; Count is then 0 because the one remaining
            // patient is hidden.
            dbp.Delete(patients[1][0]);
            Assert.Single(Rows("SELECT id, dbname FROM patients;"));
            Assert.False(File.Exists(LogFiles.DataPath(patients[1][1])));
            Assert.Equal("0", dbp.Count());
            dbp.Close();
        }
    }
}
