/*
 * Stores therapy records in a SQLite file under the user's documents folder and reads them back
 * for lists and reports. DBtherapies holds one connection and an open flag that each query and
 * update method checks first, so Open must succeed before they do any work. Binary log files enter
 * through AddFile, which reads a 32-bit header to pick a CA or FA loader and its file version.
 * Each loader writes one row to list, looks its id up again by creation text and type, then writes
 * the params and data rows that carry that id. Import counts add up in statsImport, and the
 * remaining classes are plain carriers for query results.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data;
using System.Data.SQLite;

namespace ValvaTec
{
    /// <summary>
    /// Per-kind counters raised by the loaders: imported when every row of a file was written,
    /// skipped when a record with the same creation text and type already exists, errors when an
    /// insert changes no rows or the new list row cannot be found again.
    /// </summary>
    public class ImportStatistics
    {
        public uint ca_imported { get; set; }
        public uint ca_skipped { get; set; }
        public uint ca_errors { get; set; }
        public uint fa_imported { get; set; }
        public uint fa_skipped { get; set; }
        public uint fa_errors { get; set; }
    }

    /// <summary>
    /// Row of a per-day summary: the day as yyyy-mm-dd text and the counts of type 0 (CA) and type
    /// 1 (FA) list rows, kept as strings for display.
    /// </summary>
    public class ListDaysSummaryItem
    {
        public string dayDate { get; set; }
        public string dayCA { get; set; }
        public string dayFA { get; set; }
    }

    /// <summary>
    /// One list row of a day as shown to the user; DaySummary puts "CA" in type for stored type 0
    /// and "FA" for any other value.
    /// </summary>
    public class ListDaySummaryItem
    {
        public string id { get; set; }
        public string date { get; set; }
        public string time { get; set; }
        public string type { get; set; }
    }

    /// <summary>
    /// Values copied from the fa_params columns flow, mins and secs.
    /// </summary>
    public class FAparams
    {
        public uint flow { get; set; }
        public uint min { get; set; }
        public uint sec { get; set; }
    }

    /// <summary>
    /// Copy of one ca_params row; every column, including endmode added by schema version 3, is
    /// read as an unsigned integer.
    /// </summary>
    public class CAparams
    {
        public uint mode { get; set; }
        public uint pi { get; set; }
        public uint pe { get; set; }
        public uint ti { get; set; }
        public uint te { get; set; }
        public uint tp { get; set; }
        public uint ramp { get; set; }
        public uint puls { get; set; }
        public uint f { get; set; }
        public uint amp { get; set; }
        public uint maxcycles { get; set; }
        public uint endmode { get; set; }
    }

    /// <summary>
    /// Summary of one CA record filled by CAresult: PF and VC averages are divided by 100, Ti and
    /// Te averages by 1000, and timetot is left in stored units.
    /// </summary>
    public class CAresult
    {
        public uint cycles { get; set; }
        public uint timetot { get; set; }
        public double PFavg { get; set; }
        public double VCavg { get; set; }
        public double Tiavg { get; set; }
        public double Teavg { get; set; }
    }

    /// <summary>
    /// Per-day PF and VC averages filled by CASingleDayResult, both divided by 100; date is empty
    /// when the day has no qualifying cycles.
    /// </summary>
    public class CASingleDayResult
    {
        public string date { get; set; }
        public double PFavg { get; set; }
        public double VCavg { get; set; }
    }

    /// <summary>
    /// One cycle row produced by CAresultsList, which numbers cycles from 1 and sets duration to 0.
    /// </summary>
    public class CAresultsItem
    {
        public uint cyclenum { get; set; }
        public uint PF { get; set; }
        public uint VC { get; set; }
        public uint duration { get; set; }
    }

    public class DBtherapies
    {
        /// <summary>
        /// Connection reused by every query and import; Open creates a new one only while bOpened
        /// is false.
        /// </summary>
        SQLiteConnection db_conn;
        /// <summary>
        /// Gate checked by the query, update and import methods: set only after db_conn.Open
        /// succeeds and cleared only by a successful Close.
        /// </summary>
        private bool bOpened;
        /// <summary>
        /// Counters raised by the file loaders; nothing in this class resets them, so they keep
        /// adding up across AddFile calls.
        /// </summary>
        public ImportStatistics statsImport;

        public DBtherapies()
        {
            bOpened = false;
            statsImport = new ImportStatistics();
        }

        /// <summary>
        /// Database files live in a ValvaTec folder under the user's documents folder; the trailing
        /// backslash lets a file name be appended directly. The folder itself is not created here.
        /// </summary>
        private string GeneratePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ValvaTec\\";
        }

        /// <summary>
        /// Builds an empty schema in the named file and stamps it as version 3, the layout Open
        /// upgrades older files to. Opening with create-on-missing skips the version check, and
        /// every table is dropped first, so data already in the file is lost. Returns true only
        /// when the version row was inserted; on that path the connection is closed again, so
        /// callers must call Open before using the new file.
        /// </summary>
        public bool GenerateNew(string filename)
        {
            bool b = false;
            Open(filename, true);
            if (bOpened)
            {
                try
                {
                    // The script runs as one batch in a single transaction; list and ca_params
                    // already carry the columns the two upgrade methods add, so a new file needs
                    // no upgrade.
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = @"BEGIN TRANSACTION;
                    DROP TABLE IF EXISTS 'options';
                    CREATE TABLE IF NOT EXISTS 'options' (
                    	'version'	INTEGER NOT NULL
                    );
                    DROP TABLE IF EXISTS 'list';
                    CREATE TABLE IF NOT EXISTS 'list'(
                        'id'    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                        'creation'  TEXT NOT NULL,
                        'type'  INTEGER NOT NULL,
	                    'dev_serial'  INTEGER NOT NULL DEFAULT 0,
	                    'dev_fw'  varchar NOT NULL DEFAULT '-'
                    );
                    DROP TABLE IF EXISTS 'fa_params';
                    CREATE TABLE IF NOT EXISTS 'fa_params'(
                        'id'    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                        'list_id'   INTEGER NOT NULL,
                        'flow'  INTEGER NOT NULL,
                        'mins'  INTEGER NOT NULL,
                        'secs'  INTEGER NOT NULL
                    );
                    DROP TABLE IF EXISTS 'fa_data';
                    CREATE TABLE IF NOT EXISTS 'fa_data'(
                        'id'    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                        'list_id'   INTEGER NOT NULL,
                        'cont'  INTEGER NOT NULL,
                        'time_tot'  INTEGER NOT NULL,
                        'time_start'    TEXT NOT NULL,
                        'time_end'  TEXT NOT NULL
                    );
                    DROP TABLE IF EXISTS 'ca_params';
                    CREATE TABLE IF NOT EXISTS 'ca_params'(
                        'id'    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                        'list_id'   INTEGER NOT NULL,
                        'mode'  INTEGER NOT NULL,
                        'pi'    INTEGER,
                        'pe'    INTEGER,
                        'ti'    INTEGER,
                        'te'    INTEGER,
                        'tp'    INTEGER,
                        'ramp'  INTEGER,
                        'puls'  INTEGER,
                        'f' INTEGER,
                        'amp'   INTEGER,
                        'maxcycles' INTEGER,
                        'endmode'   INTEGER
                    );
                    DROP TABLE IF EXISTS 'ca_data';
                    CREATE TABLE IF NOT EXISTS 'ca_data'(
                        'id'    INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
                        'list_id'   INTEGER NOT NULL,
                        'type'  INTEGER NOT NULL,
                        'cont'  INTEGER NOT NULL,
                        'time_tot'  INTEGER NOT NULL,
                        'pf'    INTEGER,
                        'vc'    INTEGER,
                        'time_start'    TEXT NOT NULL,
                        'time_end'  TEXT NOT NULL
                    );
                    COMMIT; ",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.ExecuteNonQuery();
                        // options was just created empty, so this writes its only row, which
                        // DBversion later reads back with ExecuteScalar.
                        db_comm.CommandText = "INSERT INTO options (version) VALUES (3);";
                        // The single inserted row makes ExecuteNonQuery return 1, which is the
                        // success signal.
                        if (db_comm.ExecuteNonQuery() > 0)
                            b = true;
                    }
                    Close();
                }
                catch (SQLiteException)
                {

                }
            }
            return b;
        }

        /// <summary>
        /// Brings a version 1 file to version 2 in one transaction. The new columns have defaults,
        /// so existing list rows get serial 0 and firmware '-', the same values the loaders write
        /// for version 1 log files. Success is read from the change count ExecuteNonQuery reports
        /// for the batch.
        /// </summary>
        public bool UpdateV1toV2() //Add device serial & firmware columns
        {
            bool b = false;
            if (bOpened)
            {
                try
                {
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.CommandText = @"BEGIN TRANSACTION;
                    ALTER TABLE list ADD COLUMN dev_serial INTEGER NOT NULL DEFAULT 0;
                    ALTER TABLE list ADD COLUMN dev_fw varchar NOT NULL DEFAULT '-';
                    UPDATE options SET version = 2;
                    COMMIT; ";
                        db_comm.CommandType = CommandType.Text;
                        if (db_comm.ExecuteNonQuery() > 0)
                            b = true;
                    }
                }
                catch (SQLiteException)
                {

                }
            }
            return b;
        }

        /// <summary>
        /// Adds endmode to ca_params with default 0, the same value load_file_ca stores for log
        /// files older than file version 3, and stamps the file as version 3. On a version 1 file
        /// it must run after UpdateV1toV2, as Open does.
        /// </summary>
        public bool UpdateV2toV3() //Add cycle end mode column to ca_params
        {
            bool b = false;
            if (bOpened)
            {
                try
                {
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.CommandText = @"BEGIN TRANSACTION;
                    ALTER TABLE ca_params ADD COLUMN endmode INTEGER DEFAULT 0;
                    UPDATE options SET version = 3;
                    COMMIT; ";
                        db_comm.CommandType = CommandType.Text;
                        if (db_comm.ExecuteNonQuery() > 0)
                            b = true;
                    }
                }
                catch (SQLiteException)
                {

                }
            }
            return b;
        }

        /// <summary>
        /// Opens filename inside the folder from GeneratePath. Without bCreateOnMissing the file
        /// must already exist and its stored version is raised step by step: version 1 runs both
        /// updates in order, version 2 only the second, any other value none. The update results
        /// are not checked, so the return value only reports whether the connection is open. When a
        /// connection is already open nothing changes and true is returned.
        /// </summary>
        public bool Open(string filename, bool bCreateOnMissing)
        {
            if (!bOpened)
            {
                try
                {
                    // The path is wrapped in double quotes inside the connection string so that
                    // spaces in the documents path stay within the one Data Source value.
                    if (bCreateOnMissing) db_conn = new SQLiteConnection("Data Source=\"" + GeneratePath() + filename + "\";Version=3;");
                    else db_conn = new SQLiteConnection("Data Source=\"" + GeneratePath() + filename + "\";Version=3;FailIfMissing=True;");
                    db_conn.Open();
                    // Set before the version check because DBversion and the update methods do
                    // nothing unless bOpened is true.
                    bOpened = true;
                    //Get DB version
                    if (!bCreateOnMissing)
                    {
                        uint dbVer = 0;
                        // If the version cannot be read, the file is left at whatever layout it
                        // has.
                        if (DBversion(ref dbVer))
                        {
                            if (dbVer == 1)
                            {
                                UpdateV1toV2();
                                UpdateV2toV3();
                            }
                            else if (dbVer == 2)
                            {
                                UpdateV2toV3();
                            }
                        }                           
                    }
                }
                catch (SQLiteException)
                {

                }
            }
            return bOpened;
        }

        /// <summary>
        /// Closes the connection and clears bOpened; does nothing when no connection is open.
        /// </summary>
        public void Close()
        {
            if (bOpened)
            {
                try
                {
                    db_conn.Close();
                    bOpened = false;
                }
                catch (SQLiteException)
                {

                }
            }
        }

        /// <summary>
        /// Reads the version column of options into ver. ExecuteScalar returns null when options
        /// has no row, which Convert.ToUInt32 turns into 0, so Open then runs no upgrade. Returns
        /// false only on a SQLite error.
        /// </summary>
        public bool DBversion(ref uint ver)
        {
            if (bOpened)
            {
                try
                {
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.CommandText = "SELECT version FROM options;";
                        db_comm.CommandType = CommandType.Text;
                        ver = Convert.ToUInt32(db_comm.ExecuteScalar());
                    }
                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Fills item with one day's CA and FA counts for a chart. date must be yyyy-mm-dd text,
        /// because it is compared as a string with strftime output. When the day has no list rows
        /// the query returns nothing and item keeps whatever it held.
        /// </summary>
        public void DaySummaryForGraph(ref ListDaysSummaryItem item, string date)
        {
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    // Type 0 rows add to CA and type 1 rows to FA; the WHERE fixes the day, so the
                    // GROUP BY yields at most one row.
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText =  "SELECT strftime('%Y-%m-%d',creation) AS date," +
                                        "SUM(CASE WHEN type = '0' THEN 1 ELSE 0 END) AS CA, "+
                                        "SUM(CASE WHEN type = '1' THEN 1 ELSE 0 END) AS FA "+
                                        "FROM list " +
                                        "WHERE strftime('%Y-%m-%d',creation) = @date " +
                                        "GROUP BY strftime('%Y-%m-%d',creation);",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.Parameters.AddWithValue("@date", date);
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            item.dayDate = sqlite_datareader["date"].ToString();
                            item.dayCA = sqlite_datareader["CA"].ToString();
                            item.dayFA = sqlite_datareader["FA"].ToString();
                        }
                    }
                }
                catch (SQLiteException)
                {
                }
            }
        }

        /// <summary>
        /// Refills list with one ListDaysSummaryItem per day that has list rows. An empty dateFrom
        /// or dateTo leaves that side open, so four query forms cover the combinations; bounds
        /// compare as yyyy-mm-dd text and BETWEEN includes both ends. For example dateFrom "" with
        /// dateTo set runs the &lt;= form and lists every day up to and including dateTo.
        /// </summary>
        public void DaysSummary(ref ListView list, string dateFrom, string dateTo)
        {
            if (bOpened)
            {
                try
                {
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        if (dateFrom == "" && dateTo == "")
                        {
                            db_comm.CommandText = "SELECT strftime('%Y-%m-%d',creation) AS date," +
                                                    "SUM(CASE WHEN type = '0' THEN 1 ELSE 0 END) AS CA, " +
                                                    "SUM(CASE WHEN type = '1' THEN 1 ELSE 0 END) AS FA " +
                                                    "FROM list " +
                                                    "GROUP BY strftime('%Y-%m-%d',creation);";
                        }
                        else if (dateFrom != "" && dateTo == "")
                        {
                            db_comm.CommandText =   "SELECT strftime('%Y-%m-%d',creation) AS date," +
                                                    "SUM(CASE WHEN type = '0' THEN 1 ELSE 0 END) AS CA, " +
                                                    "SUM(CASE WHEN type = '1' THEN 1 ELSE 0 END) AS FA " +
                                                    "FROM list " +
                                                    "WHERE strftime('%Y-%m-%d',creation) >= @dateFrom " + 
                                                    "GROUP BY strftime('%Y-%m-%d',creation);";
                            db_comm.Parameters.AddWithValue("@dateFrom", dateFrom);
                        }
                        else if (dateFrom == "" && dateTo != "")
                        {
                            db_comm.CommandText =   "SELECT strftime('%Y-%m-%d',creation) AS date," +
                                                    "SUM(CASE WHEN type = '0' THEN 1 ELSE 0 END) AS CA, " +
                                                    "SUM(CASE WHEN type = '1' THEN 1 ELSE 0 END) AS FA " +
                                                    "FROM list " +
                                                    "WHERE strftime('%Y-%m-%d',creation) <= @dateTo " + 
                                                    "GROUP BY strftime('%Y-%m-%d',creation);";
                            db_comm.Parameters.AddWithValue("@dateTo", dateTo);
                        }
                        else
                        {
                            db_comm.CommandText =   "SELECT strftime('%Y-%m-%d',creation) AS date," +
                                                    "SUM(CASE WHEN type = '0' THEN 1 ELSE 0 END) AS CA, " +
                                                    "SUM(CASE WHEN type = '1' THEN 1 ELSE 0 END) AS FA " +
                                                    "FROM list " +
                                                    "WHERE strftime('%Y-%m-%d',creation) BETWEEN @dateFrom AND @dateTo " + 
                                                    "GROUP BY strftime('%Y-%m-%d',creation);";
                            db_comm.Parameters.AddWithValue("@dateFrom", dateFrom);
                            db_comm.Parameters.AddWithValue("@dateTo", dateTo);
                        }
                        db_comm.CommandType = CommandType.Text;
                        // Cleared before the query runs, so a database error leaves the list empty
                        // or partly filled rather than holding the previous range.
                        list.Items.Clear();
                        SQLiteDataReader sqlite_datareader = db_comm.ExecuteReader();

                        while (sqlite_datareader.Read())
                        {
                            list.Items.Add(new ListDaysSummaryItem()
                            {
                                dayDate = sqlite_datareader["date"].ToString(),
                                dayCA = sqlite_datareader["CA"].ToString(),
                                dayFA = sqlite_datareader["FA"].ToString()
                            });
                        }
                    }
                }
                catch (SQLiteException)
                {

                }
            }
        }

        /// <summary>
        /// Lists every list row of strDate in creation order with its id and hh:mm time. The id
        /// string is what FAparams, FAdata, CAparams and the CA result methods take as list_id.
        /// </summary>
        public void DaySummary(string strDate,ref ListView list)
        {
            if (bOpened)
            {
                try
                {
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.CommandText = "SELECT id,strftime('%Y-%m-%d',creation) AS date,strftime('%H:%M',creation) AS time,type FROM list WHERE strftime('%Y-%m-%d',creation)=@date ORDER BY creation;";
                        db_comm.Parameters.AddWithValue("@date", strDate);
                        db_comm.CommandType = CommandType.Text;
                        list.Items.Clear();

                        SQLiteDataReader sqlite_datareader = db_comm.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            list.Items.Add(new ListDaySummaryItem()
                            {
                                id = sqlite_datareader["id"].ToString(),
                                date = sqlite_datareader["date"].ToString(),
                                time = sqlite_datareader["time"].ToString(),
                                type = (sqlite_datareader["type"].ToString() == "0" ? "CA" : "FA")
                            });
                        }
                    }
                }
                catch (SQLiteException)
                {

                }
            }
        }

        /// <summary>
        /// Finds the oldest (bFirst) or newest list row by sorting on creation and taking one row,
        /// then splits its date into numbers. Returns false when list is empty, on error or with no
        /// connection, leaving y, m and d unchanged.
        /// </summary>
        public bool GetFirstLastDate(bool bFirst,ref int y, ref int m, ref int d)
        {
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT strftime('%Y',creation) AS y,strftime('%m',creation)AS m,strftime('%d',creation) AS d FROM list ORDER BY creation "
                    })
                    {
                        // Completes the ORDER BY clause; the base text already ends with a space,
                        // so the direction keyword joins cleanly.
                        db_comm.CommandText += (bFirst ? "ASC LIMIT 1;" : "DESC LIMIT 1;");
                        db_comm.CommandType = CommandType.Text;
                        sqlite_datareader = db_comm.ExecuteReader();

                        if (sqlite_datareader.Read())
                        {
                            // strftime gives zero-padded text such as "07", which Convert.ToInt32
                            // parses to 7.
                            y = Convert.ToInt32(sqlite_datareader["y"]);
                            m = Convert.ToInt32(sqlite_datareader["m"]);
                            d = Convert.ToInt32(sqlite_datareader["d"]);
                            return true;
                        }
                    }
                }
                catch (SQLiteException)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Copies the first fa_params row for list_id into p, mapping mins and secs to min and sec.
        /// Returns false when no row matches or on a database error.
        /// </summary>
        public bool FAparams(string list_id, ref FAparams p)
        {
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT * FROM fa_params WHERE list_id=@list_id;",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.Parameters.AddWithValue("@list_id", list_id);
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            p.flow = Convert.ToUInt32(sqlite_datareader["flow"]);
                            p.min = Convert.ToUInt32(sqlite_datareader["mins"]);
                            p.sec = Convert.ToUInt32(sqlite_datareader["secs"]);
                        }
                        else
                            return false;
                    }
                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads time_tot from the first fa_data row for list_id; load_file_fa writes one such row
        /// per FA record. Returns false when none exists or on a database error.
        /// </summary>
        public bool FAdata(string list_id, ref uint timetot)
        {
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT * FROM fa_data WHERE list_id=@list_id;",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.Parameters.AddWithValue("@list_id", list_id);
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            timetot = Convert.ToUInt32(sqlite_datareader["time_tot"]);
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the first ca_params row for list_id into p, one conversion per column; returns
        /// false when the record has no params row or on a database error.
        /// </summary>
        public bool CAparams(string list_id, ref CAparams p)
        {
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT * FROM ca_params WHERE list_id=@list_id;",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.Parameters.AddWithValue("@list_id", list_id);
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            p.mode = Convert.ToUInt32(sqlite_datareader["mode"]);
                            p.pi = Convert.ToUInt32(sqlite_datareader["pi"]);
                            p.pe = Convert.ToUInt32(sqlite_datareader["pe"]);
                            p.ti = Convert.ToUInt32(sqlite_datareader["ti"]);
                            p.te = Convert.ToUInt32(sqlite_datareader["te"]);
                            p.tp = Convert.ToUInt32(sqlite_datareader["tp"]);
                            p.ramp = Convert.ToUInt32(sqlite_datareader["ramp"]);
                            p.puls = Convert.ToUInt32(sqlite_datareader["puls"]);
                            p.f = Convert.ToUInt32(sqlite_datareader["f"]);
                            p.amp = Convert.ToUInt32(sqlite_datareader["amp"]);
                            p.maxcycles = Convert.ToUInt32(sqlite_datareader["maxcycles"]);
                            p.endmode = Convert.ToUInt32(sqlite_datareader["endmode"]);
                        }
                        else
                            return false;
                    }
                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Averages PF and VC over the cycles of all CA records created on date. The inner select
        /// keeps list rows of that day with type 0, the join pairs them with their ca_data rows,
        /// and only rows of type 1 with pf above 0 count. An aggregate without GROUP BY returns one
        /// row even with no matches, but its date is then NULL, which is how an empty day is
        /// detected and false returned.
        /// </summary>
        public bool CASingleDayResult(string date, ref CASingleDayResult res)
        {
            bool b = true;
            if (bOpened)
            {
                try
                {
                    //The "pf > 0" condition only uses cycles with a measured PF
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT strftime('%Y-%m-%d',creation) as date,AVG(pf) AS pfavg,AVG(vc) as vcavg " +
                                        "FROM (SELECT id,creation FROM list WHERE strftime('%Y-%m-%d',creation)=@date AND list.type=\"0\") AS l " +
                                        "INNER JOIN (SELECT list_id,type,pf,vc FROM ca_data) AS d ON l.id = d.list_id " +
                                        "WHERE type=\"1\" AND pf > 0;"
                    })
                    {
                        db_comm.Parameters.AddWithValue("@date", date);
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            res.date = (sqlite_datareader.IsDBNull(0) ? "" : sqlite_datareader[0].ToString());
                            // Stored values are hundredths: an average pf of 1250 gives PFavg
                            // 12.5. A NULL average becomes 0.
                            res.PFavg = (sqlite_datareader.IsDBNull(1) ? 0 : Convert.ToDouble(sqlite_datareader[1])) / 100.0;
                            res.VCavg = (sqlite_datareader.IsDBNull(2) ? 0 : Convert.ToDouble(sqlite_datareader[2])) / 100.0;
                            if (sqlite_datareader.IsDBNull(0)) //If there is no data the date is null
                                b = false;
                        }
                        else
                            b = false;
                        sqlite_datareader.Close();
                    }
                }
                catch (SQLiteException)
                {
                    b = false;
                }
            }
            return b;
        }
               

        public bool CAresult(string list_id, ref CAresult res)
        {
            if (bOpened)
            {
                try
                {

                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.Parameters.AddWithValue("@list_id", list_id);

                        //Get the cycle count
                        db_comm.CommandText = "SELECT COUNT(*) FROM ca_data WHERE list_id=@list_id AND type=\"1\" AND pf > 0;";
                        db_comm.CommandType = CommandType.Text;
                        // COUNT always yields one value, 0 for a record with no qualifying rows.
                        res.cycles = Convert.ToUInt32(db_comm.ExecuteScalar());

                        //Get the average PF VC and Te values
                        db_comm.CommandText = "SELECT AVG(pf) AS pfavg,AVG(vc) AS vcavg,AVG(time_tot) AS teavg FROM ca_data WHERE list_id=@list_id AND type=\"1\" AND pf > 0;";
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            res.PFavg = (sqlite_datareader.IsDBNull(0) ? 0 : Convert.ToDouble(sqlite_datareader[0])) / 100.0;
                            res.VCavg = (sqlite_datareader.IsDBNull(1) ? 0 : Convert.ToDouble(sqlite_datareader[1])) / 100.0;
                            // PF and VC are divided by 100 and time_tot by 1000: an average
                            // time_tot of 1500 gives Teavg 1.5.
                            res.Teavg = (sqlite_datareader.IsDBNull(2) ? 0 : Convert.ToDouble(sqlite_datareader[2])) / 1000.0;
                        }
                        else
                            return false;
                        // Each reader is closed before the shared command runs its next query on
                        // the same connection.
                        sqlite_datareader.Close();

                        //Get the average Ti value
                        db_comm.CommandText = "SELECT AVG(time_tot) AS tiavg FROM ca_data WHERE list_id=@list_id AND type=\"0\";";
                        sqlite_datareader = db_comm.ExecuteReader();
                        if (sqlite_datareader.Read())
                        {
                            res.Tiavg = (sqlite_datareader.IsDBNull(0) ? 0 : Convert.ToDouble(sqlite_datareader[0])) / 1000.0;
                        }
                        else
                            return false;
                        sqlite_datareader.Close();

                        //Get the total amount of time
                        db_comm.CommandText = "SELECT SUM(time_tot) AS timetot FROM ca_data WHERE list_id=@list_id;";
                        // SUM over no rows gives NULL, turned into 0 below; this total stays in
                        // raw time_tot units, unlike the averages.
                        object timetot = db_comm.ExecuteScalar();
                        res.timetot = (timetot == DBNull.Value ? 0 : Convert.ToUInt32(timetot));
                    }
                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the contents of res with one item per qualifying cycle (type 1, pf above 0) of
        /// list_id, numbered from 1 in the order the reader returns rows, since the query has no
        /// ORDER BY. PF and VC are the raw stored values, not divided by 100 as in CAresult.
        /// </summary>
        public bool CAresultsList(string list_id,ref List<CAresultsItem> res)
        {
            if (bOpened)
            {
                try
                {

                    SQLiteDataReader sqlite_datareader;
                    uint cycleCount = 1;
                    res.Clear();

                    //Get the PF VC and Te values
                    using (var db_comm = new SQLiteCommand(db_conn)
                    {
                        CommandText = "SELECT * FROM ca_data WHERE list_id=@list_id AND type=\"1\" AND pf > 0;",
                        CommandType = CommandType.Text
                    })
                    {
                        db_comm.Parameters.AddWithValue("@list_id", list_id);
                        sqlite_datareader = db_comm.ExecuteReader();
                        while (sqlite_datareader.Read())
                        {
                            res.Add(new CAresultsItem() { cyclenum = cycleCount, PF = Convert.ToUInt32(sqlite_datareader["pf"]), VC = Convert.ToUInt32(sqlite_datareader["vc"]), duration = 0 });
                            cycleCount++;
                        }
                        sqlite_datareader.Close();
                    }

                }
                catch (SQLiteException)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns a packed device date and time into the yyyy-mm-ddThh:mm:ss text stored in
        /// creation, time_start and time_end; the same text is the key query_list_id matches on.
        /// The date word holds the year past 2000 in its low byte, then month, then day; the time
        /// word holds the second in its low byte, then minute, then hour. For instance a time word
        /// with hour byte 13, minute byte 7 and second byte 9 formats as 13:07:09.
        /// </summary>
        private string create_time_string(sdlog_datetime_t dt)
        {
            return string.Format("{0:0000}-{1:00}-{2:00}T{3:00}:{4:00}:{5:00}",
                ((dt.uiDate & 0xFF) + 2000), //Year
                ((dt.uiDate >> 8) & 0xFF), //Month
                ((dt.uiDate >> 16) & 0xFF), //Day
                ((dt.uiTime >> 16) & 0xFF), //Hour
                ((dt.uiTime >> 8) & 0xFF), //Minute
                (dt.uiTime & 0xFF)); //Second
        }

        /// <summary>
        /// Reads the device block: serial, packed firmware version, a 10-byte suffix and two spare
        /// words, 26 bytes in all. Zero bytes in the suffix are dropped rather than ending it. The
        /// version's top three bytes become major, minor and revision and its low byte is not used,
        /// so 0x01020300 gives 1.2.3. Any read error is swallowed and false returned; the loaders
        /// do not check that result.
        /// </summary>
        private bool load_device_info(ref FileReader fr,ref sdlog_device_t device)
        {
            bool b = false;
            try
            {
                // Reset first because the suffix is built by appending characters.
                device.strVerAdd = "";
                device.uiSerial = fr.ReadUInt32();
                uint ver = fr.ReadUInt32();
                {
                    char ch;
                    for(int i = 0;i < 10;i++)
                    {
                        ch = (char)fr.ReadByte();
                        if (ch != 0) device.strVerAdd += ch.ToString();
                    }
                }
                device.uiSpare1 = fr.ReadUInt32();
                device.uiSpare2 = fr.ReadUInt32();
                b = true;
                //Parse version
                device.ver_maj = (byte)(ver >> 24);
                device.ver_min = (byte)(ver >> 16);
                device.ver_rev = (byte)(ver >> 8);
            }
            catch (Exception)
            {
            }
            return b;
        }

        /// <summary>
        /// Reads the packed date word and then the time word, 8 bytes in all. Both are stored only
        /// after both reads succeed; otherwise creation keeps its prior values and false is
        /// returned.
        /// </summary>
        private bool load_timestamp(ref FileReader fr,ref sdlog_datetime_t creation)
        {
            bool b = false;
            try
            {
                uint date = fr.ReadUInt32();
                uint time = fr.ReadUInt32();
                creation.uiDate = date;
                creation.uiTime = time;
                b = true;
            }
            catch (Exception)
            {
            }
            return b;
        }

        /// <summary>
        /// Imports one CA log whose header word has been consumed. ver chooses the layout: from 2
        /// on a device block precedes the timestamp, and from 3 on an end-mode word follows the
        /// eleven parameter words. A record whose creation text with type 0 is already in list is
        /// counted as skipped and its data left unread, still returning true. Otherwise the list
        /// row is written, its id fetched back, then params, then one ca_data row per remaining
        /// record until the stream ends or an insert fails. Read and SQLite exceptions are not
        /// caught here and reach AddFile.
        /// </summary>
        private bool load_file_ca(ref FileReader fr,uint ver)
        {
            bool b = true;
            uint list_id = 0;
            sdlog_device_t dev = new sdlog_device_t();
            sdlog_datetime_t creation = new sdlog_datetime_t();
            sdlog_params_ca_t ca_params = new sdlog_params_ca_t();
            sdlog_ca_aggr_t entry = new sdlog_ca_aggr_t();

            // Header fields are read before the duplicate check because the creation timestamp is
            // needed for it.
            if (ver > 1) load_device_info(ref fr,ref dev);
            load_timestamp(ref fr, ref creation);
            ca_params.usMode = fr.ReadUInt16();
            ca_params.usPi = fr.ReadUInt16();
            ca_params.usPe = fr.ReadUInt16();
            ca_params.usTi = fr.ReadUInt16();
            ca_params.usTe = fr.ReadUInt16();
            ca_params.usTp = fr.ReadUInt16();
            ca_params.usRamp = fr.ReadUInt16();
            ca_params.usPuls = fr.ReadUInt16();
            ca_params.usF = fr.ReadUInt16();
            ca_params.usAmp = fr.ReadUInt16();
            ca_params.usMaxCycles = fr.ReadUInt16();
            if (ver > 2) ca_params.usCycleEndMode = fr.ReadUInt16(); //This was added in file version 3
            else ca_params.usCycleEndMode = 0;

            if (query_list_id(create_time_string(creation), 0, ref list_id)) //DB item is already present
            {
                statsImport.ca_skipped++;
            }
            else
            {
                using (var db_comm = new SQLiteCommand(db_conn))
                {
                    // Version 1 files carry no device block, so the row gets serial 0 and firmware
                    // "-", matching the column defaults.
                    if (ver == 1) db_comm.CommandText = @"INSERT INTO list(creation, type, dev_serial, dev_fw) VALUES (" + "\"" + create_time_string(creation) + "\", 0, 0, \"-\");";
                    else if (ver > 1)
                    {
                        // Firmware text is "major.minor.rev suffix"; an empty suffix leaves a
                        // trailing space, as in "1.2.3 ".
                        string fw = string.Format("{0}.{1}.{2} {3}",
                        dev.ver_maj,
                        dev.ver_min,
                        dev.ver_rev,
                        dev.strVerAdd);
                        db_comm.CommandText = @"INSERT INTO list(creation, type, dev_serial, dev_fw) VALUES (" + "\"" + create_time_string(creation) + "\", 0, " + dev.uiSerial + ", @fw);";
                        db_comm.Parameters.AddWithValue("@fw", fw);
                    }
                    db_comm.CommandType = CommandType.Text;
                    if (db_comm.ExecuteNonQuery() > 0)
                    {
                        // Cleared because the following statements have their values formatted
                        // into the text and no longer use @fw.
                        db_comm.Parameters.Clear();
                        // The new row's id is found by looking it up again by creation text and
                        // type rather than by reading a last insert id.
                        if (query_list_id(create_time_string(creation), 0, ref list_id))
                        {
                            db_comm.CommandText = string.Format("INSERT INTO ca_params(list_id, mode, pi, pe, ti, te, tp, ramp, puls, f, amp, maxcycles, endmode) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12});",
                                list_id,
                                ca_params.usMode,
                                ca_params.usPi,
                                ca_params.usPe,
                                ca_params.usTi,
                                ca_params.usTe,
                                ca_params.usTp,
                                ca_params.usRamp,
                                ca_params.usPuls,
                                ca_params.usF,
                                ca_params.usAmp,
                                ca_params.usMaxCycles,
                                ca_params.usCycleEndMode);
                            if (db_comm.ExecuteNonQuery() > 0)
                            {
                                // Each data record is 39 bytes: two 8-byte timestamps, a type
                                // byte, a 16-bit count and five 32-bit words, of which the two
                                // spares are read but not stored. The loop stops at the first
                                // failed insert, leaving rows already written in place.
                                while (b && fr.pos < fr.length)
                                {
                                    //Get data
                                    load_timestamp(ref fr, ref entry.start);
                                    load_timestamp(ref fr, ref entry.end);
                                    entry.data.ucType = fr.ReadByte();
                                    entry.data.usCount = fr.ReadUInt16();
                                    entry.data.uiTime = fr.ReadUInt32();
                                    entry.data.uiPF = fr.ReadUInt32();
                                    entry.data.uiVC = fr.ReadUInt32();
                                    entry.data.uiSpare1 = fr.ReadUInt32();
                                    entry.data.uiSpare2 = fr.ReadUInt32();
                                    //Store data in DB
                                    db_comm.CommandText = string.Format("INSERT INTO ca_data(list_id, type, cont, time_tot, pf, vc, time_start, time_end) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, \"{6}\", \"{7}\");",
                                        list_id,
                                        entry.data.ucType,
                                        entry.data.usCount,
                                        entry.data.uiTime,
                                        entry.data.uiPF,
                                        entry.data.uiVC,
                                        create_time_string(entry.start),
                                        create_time_string(entry.end));
                                    if (db_comm.ExecuteNonQuery() <= 0)
                                    {
                                        //An error occured during data insertion
                                        statsImport.ca_errors++;
                                        b = false;
                                    }
                                }
                                // Counted as imported only if every data row went in; a failure
                                // was already counted as an error.
                                if (b) statsImport.ca_imported++;
                            }
                            else
                            {
                                //An error occured during parameter insertion
                                statsImport.ca_errors++;
                                b = false;
                            }
                        }
                        else
                        {
                            // The list row was written but could not be found again, so no params
                            // or data are stored for it.
                            statsImport.ca_errors++;
                            b = false;
                        }

                    }
                    else
                    {
                        //An error occured during list insertion
                        statsImport.ca_errors++;
                        b = false;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Imports one FA log: an optional device block from version 2, the creation timestamp,
        /// three parameter words and a single aggregate record, all read up front. A record whose
        /// creation text with type 1 already exists is counted as skipped. Otherwise it writes the
        /// list row, looks its id up again, then writes one fa_params and one fa_data row, counting
        /// one error and returning false at the first step that changes no rows.
        /// </summary>
        private bool load_file_fa(ref FileReader fr, uint ver)
        {
            bool b = true;
            uint list_id = 0;
            sdlog_device_t dev = new sdlog_device_t();
            sdlog_datetime_t creation = new sdlog_datetime_t();
            sdlog_params_fa_t fa_params = new sdlog_params_fa_t();
            sdlog_fa_aggr_t entry = new sdlog_fa_aggr_t();

            if (ver > 1) load_device_info(ref fr, ref dev);
            load_timestamp(ref fr, ref creation);
            fa_params.usFlow = fr.ReadUInt16();
            fa_params.usMins = fr.ReadUInt16();
            fa_params.usSecs = fr.ReadUInt16();
            // The aggregate is the start and end timestamps, a 16-bit count, the total time and
            // two spare words that are read but not stored.
            load_timestamp(ref fr, ref entry.start);
            load_timestamp(ref fr, ref entry.end);
            entry.data.usCount = fr.ReadUInt16();
            entry.data.uiTime = fr.ReadUInt32();
            entry.data.uiSpare1 = fr.ReadUInt32();
            entry.data.uiSpare2 = fr.ReadUInt32();

            if (query_list_id(create_time_string(creation), 1, ref list_id)) //DB item is already present
            {
                statsImport.fa_skipped++;
            }
            else
            {
                using (var db_comm = new SQLiteCommand(db_conn))
                {
                    // Same version 1 defaults as the CA loader, here with type 1.
                    if(ver == 1) db_comm.CommandText = @"INSERT INTO list(creation, type, dev_serial, dev_fw) VALUES (" + "\"" + create_time_string(creation) + "\", 1, 0, \"-\");";
                    else if(ver > 1)
                    {
                        string fw = string.Format("{0}.{1}.{2} {3}",
                        dev.ver_maj,
                        dev.ver_min,
                        dev.ver_rev,
                        dev.strVerAdd);
                        db_comm.CommandText = @"INSERT INTO list(creation, type, dev_serial, dev_fw) VALUES (" + "\"" + create_time_string(creation) + "\", 1, " + dev.uiSerial + ", @fw);";
                        db_comm.Parameters.AddWithValue("@fw", fw);
                    }
                    db_comm.CommandType = CommandType.Text;
                    if (db_comm.ExecuteNonQuery() > 0)
                    {
                        // Cleared because the following inserts format their values into the text.
                        db_comm.Parameters.Clear();
                        if (query_list_id(create_time_string(creation), 1, ref list_id))
                        {
                            //Insert FA params
                            db_comm.CommandText = string.Format("INSERT INTO fa_params(list_id, flow, mins, secs) VALUES ({0}, {1}, {2}, {3});",
                                list_id,
                                fa_params.usFlow,
                                fa_params.usMins,
                                fa_params.usSecs);
                            if (db_comm.ExecuteNonQuery() > 0)
                            {
                                //Insert FA aggr into data
                                db_comm.CommandText = string.Format("INSERT INTO fa_data(list_id, cont, time_tot, time_start, time_end) VALUES ({0}, {1}, {2}, \"{3}\", \"{4}\")",
                                    list_id,
                                    entry.data.usCount,
                                    entry.data.uiTime,
                                    create_time_string(entry.start),
                                    create_time_string(entry.end));
                                if (db_comm.ExecuteNonQuery() > 0)
                                {
                                    statsImport.fa_imported++;
                                }
                                else
                                {
                                    statsImport.fa_errors++;
                                    b = false;
                                }
                            }
                            else
                            {
                                statsImport.fa_errors++;
                                b = false;
                            }
                        }
                        else
                        {
                            statsImport.fa_errors++;
                            b = false;
                        }
                    }
                    else
                    {
                        statsImport.fa_errors++;
                        b = false;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Imports one log file given by its full path, unlike Open, which prefixes the documents
        /// folder. The first 32-bit word chooses the loader and the file version passed to it:
        /// three CA header values map to versions 1 to 3 and two FA values to versions 1 and 2; any
        /// other header leaves the rest unread and returns false. Any exception from reading or
        /// inserting is swallowed and also yields false, while counters already raised are kept.
        /// </summary>
        public bool AddFile(string filename)
        {
            bool b = false;
            if (File.Exists(filename))
            {
                try
                {
                    FileReader fr = new FileReader();
                    using (fr.reader = new BinaryReader(File.Open(filename, FileMode.Open)))
                    {
                        // The CA loader compares the reader's position with this length to know
                        // when its data records end.
                        fr.length = (int)fr.reader.BaseStream.Length;
                        uint header = fr.ReadUInt32();
                        if (header == 0xCA106001u) b = load_file_ca(ref fr,1);
                        else if (header == 0xCA106002u) b = load_file_ca(ref fr,2);
                        else if (header == 0xCA106003u) b = load_file_ca(ref fr,3);
                        else if (header == 0xFA106001u) b = load_file_fa(ref fr,1);
                        else if (header == 0xFA106002u) b = load_file_fa(ref fr, 2);
                        fr.reader.Close();
                    }
                }
                catch (Exception)
                {

                }
            }
            return b;
        }

        /// <summary>
        /// Looks up the id of the list row with exactly this creation text and type, returning true
        /// with id set when one exists. The loaders use it both as the duplicate check before
        /// inserting and to fetch the id of the row they just inserted. type is bound as text; the
        /// column's integer affinity makes "0" compare equal to the stored 0.
        /// </summary>
        private bool query_list_id(string createStr, int type, ref uint id)
        {
            bool b = true;
            if (bOpened)
            {
                try
                {
                    SQLiteDataReader sqlite_datareader;
                    using (var db_comm = new SQLiteCommand(db_conn))
                    {
                        db_comm.CommandText = "SELECT id FROM list WHERE creation=@creation AND type=@type;";
                        db_comm.Parameters.AddWithValue("@creation", createStr);
                        db_comm.Parameters.AddWithValue("@type", type.ToString());
                        db_comm.CommandType = CommandType.Text;
                        sqlite_datareader = db_comm.ExecuteReader();
                        sqlite_datareader.Read();
                        // HasRows tells whether the query found anything, so the id is read only
                        // from an existing first row; with several matches the first one wins.
                        if (sqlite_datareader.HasRows)
                            id = Convert.ToUInt32(sqlite_datareader[0]);
                        else
                            b = false;
                    }
                }
                catch (SQLiteException)
                {
                    b = false;
                }
            }
            return b;
        }
    }
}
