/*
 * Tests DBtherapies on fresh databases fed with log files from LogFiles. It covers the import of
 * each CA and FA file version with duplicate skipping, the upgrade of a hand-built version-1
 * database, the day, result and graph figures derived from imported cycles, and the rejection of
 * missing or short input. NewDb creates and opens a database, and Count reads one day's summary.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using OxyPlot.Series;
using Xunit;

namespace ValvaTec.Tests
{
    public class TherapiesTests
    {
        /// <summary>
        /// Twelve CA settings in the order of the CAparams fields; version 3 files carry all of
        /// them, and earlier versions carry only the first eleven.
        /// </summary>
        static readonly ushort[] Settings = { 1, 200, 50, 1500, 2500, 300, 40, 2, 60, 30, 10, 1 };

        static DBtherapies NewDb(string name)
        {
            var dbt = new DBtherapies();
            Assert.True(dbt.GenerateNew(name));
            Assert.True(dbt.Open(name, false));
            return dbt;
        }

        /// <summary>
        /// DaySummaryForGraph reports the day's CA and FA therapy counts as strings.
        /// </summary>
        static void Count(DBtherapies dbt, string date, string ca, string fa)
        {
            var item = new ListDaysSummaryItem();
            dbt.DaySummaryForGraph(ref item, date);
            Assert.Equal(date, item.dayDate);
            Assert.Equal(ca, item.dayCA);
            Assert.Equal(fa, item.dayFA);
        }

        [Fact]
        public void ImportsEveryFileVersionAndSkipsTherapiesAlreadyPresent()
        {
            var dbt = NewDb("import.db");
            var day = new DateTime(2026, 3, 5, 10, 20, 30);
            string ca3 = LogFiles.Ca(3, day, Settings, new[] { new uint[] { 0, 1500, 0, 0 }, new uint[] { 1, 2500, 12000, 150 } });

            // Therapies get list ids in import order: this file becomes 1, and the next three
            // files become 2, 3 and 4.
            Assert.True(dbt.AddFile(ca3));
            Assert.Equal(1u, dbt.statsImport.ca_imported);
            var p = new CAparams();
            Assert.True(dbt.CAparams("1", ref p));
            Assert.Equal(new uint[] { 1, 200, 50, 1500, 2500, 300, 40, 2, 60, 30, 10, 1 },
                new[] { p.mode, p.pi, p.pe, p.ti, p.te, p.tp, p.ramp, p.puls, p.f, p.amp, p.maxcycles, p.endmode });

            // Importing the same file again succeeds, but it counts as skipped and adds no
            // therapy.
            Assert.True(dbt.AddFile(ca3));
            Assert.Equal(1u, dbt.statsImport.ca_skipped);
            Assert.Equal(1u, dbt.statsImport.ca_imported);
            Count(dbt, "2026-03-05", "1", "0");

            Assert.True(dbt.AddFile(LogFiles.Ca(1, day.AddHours(1), Settings, new[] { new uint[] { 1, 2000, 9000, 100 } })));
            Assert.True(dbt.AddFile(LogFiles.Fa(1, day.AddHours(2), 1250, 3, 15, 95000)));
            Assert.True(dbt.AddFile(LogFiles.Fa(2, day.AddHours(3), 800, 1, 0, 60000)));
            Assert.Equal(2u, dbt.statsImport.ca_imported);
            Assert.Equal(2u, dbt.statsImport.fa_imported);
            Assert.Equal(0u, dbt.statsImport.ca_errors + dbt.statsImport.fa_errors);
            Count(dbt, "2026-03-05", "2", "2");

            Assert.True(dbt.CAparams("2", ref p));
            // A version 1 CA file has no endmode, so it reads back as 0, while maxcycles takes the
            // eleventh setting, 10.
            Assert.Equal(0u, p.endmode);
            Assert.Equal(10u, p.maxcycles);
            var fa = new FAparams();
            uint timetot = 0;
            Assert.True(dbt.FAparams("3", ref fa));
            // Flow is kept as written, in hundredths (1250); FAsingleView divides it by 100 for
            // display.
            Assert.Equal(new uint[] { 1250, 3, 15 }, new[] { fa.flow, fa.min, fa.sec });
            Assert.True(dbt.FAdata("3", ref timetot));
            Assert.Equal(95000u, timetot);
            Assert.True(dbt.FAparams("4", ref fa));
            Assert.Equal(800u, fa.flow);
            Assert.True(dbt.FAdata("4", ref timetot));
            Assert.Equal(60000u, timetot);
            dbt.Close();
        }

        [Fact]
        public void OpeningVersion1DatabaseUpgradesItToVersion3()
        {
            using (var conn = new SQLiteConnection("Data Source=\"" + LogFiles.DataPath("v1.db") + "\";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand(conn))
                {
                    // Builds the version-1 layout by hand: ca_params has no endmode column, and
                    // options holds version 1.
                    cmd.CommandText = @"CREATE TABLE options (version INTEGER NOT NULL);
                        CREATE TABLE list (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE, creation TEXT NOT NULL, type INTEGER NOT NULL);
                        CREATE TABLE ca_params (id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE, list_id INTEGER NOT NULL, mode INTEGER NOT NULL,
                            pi INTEGER, pe INTEGER, ti INTEGER, te INTEGER, tp INTEGER, ramp INTEGER, puls INTEGER, f INTEGER, amp INTEGER, maxcycles INTEGER);
                        INSERT INTO options (version) VALUES (1);
                        INSERT INTO list (creation, type) VALUES ('2025-01-02T08:00:00', 0);
                        INSERT INTO ca_params (list_id, mode, pi, pe, ti, te, tp, ramp, puls, f, amp, maxcycles) VALUES (1, 2, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10);";
                    cmd.ExecuteNonQuery();
                }
            }

            var dbt = new DBtherapies();
            uint ver = 0;
            Assert.True(dbt.Open("v1.db", false));
            Assert.True(dbt.DBversion(ref ver));
            Assert.Equal(3u, ver);
            // endmode starts at 9 so that the check proves CAparams overwrites it with 0 after the
            // upgrade.
            var p = new CAparams { endmode = 9 };
            Assert.True(dbt.CAparams("1", ref p));
            Assert.Equal(2u, p.mode);
            Assert.Equal(0u, p.endmode);
            dbt.Close();
        }

        [Fact]
        public void DaysResultsAndGraphComeFromTheImportedCycles()
        {
            var dbt = NewDb("days.db");
            var day1 = new DateTime(2026, 4, 1, 9, 0, 0);
            var day2 = new DateTime(2026, 4, 3, 18, 30, 0);
            // There are three expirations, but the last has peak flow 0; the test expects it to be
            // left out of cycles and averages yet counted in timetot.
            Assert.True(dbt.AddFile(LogFiles.Ca(3, day1, Settings, new[] {
                new uint[] { 0, 1000, 0, 0 }, new uint[] { 1, 2000, 10000, 100 },
                new uint[] { 0, 3000, 0, 0 }, new uint[] { 1, 4000, 20000, 300 },
                new uint[] { 1, 6000, 0, 900 } })));
            Assert.True(dbt.AddFile(LogFiles.Fa(2, day2, 500, 2, 0, 1000)));

            int y = 0, m = 0, d = 0;
            Assert.True(dbt.GetFirstLastDate(true, ref y, ref m, ref d));
            Assert.Equal(new[] { 2026, 4, 1 }, new[] { y, m, d });
            Assert.True(dbt.GetFirstLastDate(false, ref y, ref m, ref d));
            Assert.Equal(new[] { 2026, 4, 3 }, new[] { y, m, d });
            Count(dbt, "2026-04-03", "0", "1");

            var res = new CAresult();
            // Traced: PF (10000+20000)/2/100 = 150, VC (100+300)/2/100 = 2, Ti (1000+3000)/2 ms =
            // 2 s, Te (2000+4000)/2 ms = 3 s, and timetot 1000+2000+3000+4000+6000 = 16000 ms.
            Assert.True(dbt.CAresult("1", ref res));
            Assert.Equal(2u, res.cycles);
            Assert.Equal(150.0, res.PFavg, 6);
            Assert.Equal(2.0, res.VCavg, 6);
            Assert.Equal(2.0, res.Tiavg, 6);
            Assert.Equal(3.0, res.Teavg, 6);
            Assert.Equal(16000u, res.timetot);

            var dayRes = new CASingleDayResult();
            Assert.True(dbt.CASingleDayResult("2026-04-01", ref dayRes));
            Assert.Equal("2026-04-01", dayRes.date);
            Assert.Equal(150.0, dayRes.PFavg, 6);
            Assert.Equal(2.0, dayRes.VCavg, 6);
            // Day two has only an FA therapy, so there is no CA result for it.
            Assert.False(dbt.CASingleDayResult("2026-04-03", ref dayRes));

            var model = new CAgraphModel("1", ref dbt).CAModel;
            var pf = (LineSeries)model.Series[0];
            var vc = (LineSeries)model.Series[1];
            // X is the cycle number; Y gives peak flow in l/min and volume in litres, which are
            // the stored values divided by 100.
            Assert.Equal(new[] { 1.0, 2.0 }, new[] { pf.Points[0].X, pf.Points[1].X });
            Assert.Equal(new[] { 100.0, 200.0 }, new[] { pf.Points[0].Y, pf.Points[1].Y });
            Assert.Equal(new[] { 1.0, 3.0 }, new[] { vc.Points[0].Y, vc.Points[1].Y });
            dbt.Close();
        }

        [Fact]
        public void MissingOrShortFilesAndMissingDatabasesFail()
        {
            var dbt = NewDb("errors.db");
            Assert.False(dbt.AddFile(LogFiles.DataPath("no-such.log")));
            // A version 3 FA file is expected to be rejected even though it is written in full.
            Assert.False(dbt.AddFile(LogFiles.Fa(3, new DateTime(2026, 5, 1), 500, 1, 0, 1000)));
            // A cut of 5 drops the last five bytes, leaving the one cycle record incomplete.
            Assert.False(dbt.AddFile(LogFiles.Ca(3, new DateTime(2026, 5, 1), Settings, new[] { new uint[] { 1, 2000, 9000, 100 } }, 5)));
            dbt.Close();
            // Opening a missing database with false as the second argument fails.
            Assert.False(new DBtherapies().Open("no-such.db", false));
        }
    }
}
