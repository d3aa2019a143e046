/*
 * Keeps a SQLite index of patients in kdm.db under the user's Personal folder, with one row per
 * patient that points to that patient's own separate database file. Open must run first: it tries
 * the existing file, and only if that fails it creates the file and builds the schema through
 * GenerateNew. Every other method checks bOpened and does nothing, or returns a failure value,
 * while the connection is closed. Add inserts a row with a new random file name and asks
 * DBtherapies to create that file. Search fills a WPF ListView with ListPatItem rows, SetDeleted
 * hides a patient by flag, and Delete removes both the row and its file.
 */
using System;
using System.Data.SQLite;
using System.IO;

namespace ValvaTec
{
    /// <summary>
    /// One patient row as shown in the list. Every value is the column read as text, and patBirth
    /// joins birthdate and birthplace with ", ", so "2000-05-01" and "X" give "2000-05-01, X".
    /// </summary>
    public class ListPatItem
    {
        public string Id { get; set; }
        public string patName { get; set; }
        public string patSurname { get; set; }
        public string patBirth { get; set; }
        public string patBirthDate { get; set; }
        public string patBirthPlace { get; set; }
        /// <summary>
        /// File name only, without a folder; it is resolved against the folder returned by
        /// GeneratePath.
        /// </summary>
        public string patDBName { get; set; }
    }

    public class DBpatients
    {
        private SQLiteConnection db_conn;
        /// <summary>
        /// Set true only after db_conn.Open() succeeds, and checked by every query method before it
        /// touches db_conn.
        /// </summary>
        private bool bOpened;

        public DBpatients()
        {
            bOpened = false;
        }

        /// <summary>
        /// The result ends with a backslash, so callers append a bare file name directly.
        /// </summary>
        private string GeneratePath()
        {
            string basepath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\ValvaTec\\";
            return basepath;
        }

        public void Open()
        {
            if (bOpened == false)
            {
                try
                {
                    // Creates the data folder if it is missing; if this throws, Open returns with
                    // bOpened still false and no connection made.
                    Directory.CreateDirectory(GeneratePath());
                }
                catch (Exception ex)
                {
                    return;
                }
                // open db
                try
                {
                    // FailIfMissing makes this attempt throw when kdm.db does not exist yet, which
                    // leaves bOpened false so the create branch below runs instead.
                    db_conn = new SQLiteConnection("Data Source=\"" + GeneratePath() + "kdm.db\";Version=3;FailIfMissing=True;");
                    db_conn.Open();
                    bOpened = true;
                }
                catch (SQLiteException ex)
                {
                }
            }
            // Reached only when the first open failed. Without FailIfMissing SQLite creates the
            // file, and GenerateNew then adds the tables and the options row.
            if (bOpened == false)
            {
                // create db
                try
                {
                    db_conn = new SQLiteConnection("Data Source=\"" + GeneratePath() + "kdm.db\";Version=3;");
                    db_conn.Open();
                    bOpened = true;
                    GenerateNew();
                }
                catch (SQLiteException ex)
                {
                }
            }
        }

        /// <summary>
        /// Does nothing when already closed. bOpened is cleared only if Close succeeds.
        /// </summary>
        public void Close()
        {
            if (bOpened == true)
            {
                try
                {
                    db_conn.Close();
                    bOpened = false;
                }
                catch (SQLiteException ex)
                {
                }
            }
        }

        /// <summary>
        /// Returns the number of patients whose deleted flag is 'F', as text, or "*err*" when the
        /// connection is closed or the query throws.
        /// </summary>
        public string Count()
        {
            if (bOpened == true)
            {
                try
                {
                    UInt32 iCount = 0;
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    cmd.CommandText = "SELECT COUNT(*) FROM patients WHERE deleted='F';";
                    cmd.CommandType = System.Data.CommandType.Text;
                    iCount = Convert.ToUInt32(cmd.ExecuteScalar());
                    return iCount.ToString();
                }
                catch (SQLiteException ex)
                {
                }
            }
            return "*err*";
        }

        /// <summary>
        /// Refills the list with non-deleted patients whose surname contains str, ignoring case,
        /// sorted by upper-cased surname. A null or empty str becomes '%%', which matches every
        /// surname. While closed, the list is left as it was.
        /// </summary>
        public void Search(string str, ref System.Windows.Controls.ListView list)
        {
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    // The text is bound as a parameter and wrapped in % on the SQL side, so "ros"
                    // matches any surname containing "ROS" in any case.
                    cmd.CommandText = "SELECT COUNT(*) FROM patients WHERE deleted='F' AND UPPER(surname) LIKE UPPER('%' || @str || '%');";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@str", str ?? "");
                    // Cleared before the query runs, so a failing count still leaves an empty
                    // list.
                    list.Items.Clear();
                    // The count runs first, so the reader runs only when there is at least one
                    // match. The same command and @str parameter are reused for the SELECT.
                    int NumRows = Convert.ToInt32(cmd.ExecuteScalar());
                    if (NumRows > 0)
                    {
                        cmd.CommandText = "SELECT * FROM patients WHERE deleted='F' AND UPPER(surname) LIKE UPPER('%' || @str || '%') ORDER BY UPPER(surname);";
                        SQLiteDataReader reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            ListPatItem it = new ListPatItem
                            {
                                Id = reader["id"].ToString(),
                                patName = reader["name"].ToString(),
                                patSurname = reader["surname"].ToString(),
                                patBirth = reader["birthdate"].ToString() + ", " + reader["birthplace"].ToString(),
                                patBirthDate = reader["birthdate"].ToString(),
                                patBirthPlace = reader["birthplace"].ToString(),
                                patDBName = reader["dbname"].ToString()
                            };
                            list.Items.Add(it);
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                }
            }
        }

        /// <summary>
        /// Builds 12 characters drawn from the 62-character alphabet and adds ".db". It returns the
        /// bare name and writes the full path, folder included, into fullpath.
        /// </summary>
        private string RandomDBname(ref string fullpath)
        {
            Random random = new Random();
            string chars = "abcdefghijklmnopqrstuvwyxzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            char[] stringChars = new char[12];
            for (int i = 0; i < 12; i++)
            {
                stringChars[i] = chars[random.Next(chars.Length)];
            }
            fullpath = GeneratePath();
            string str = new string(stringChars);
            str = str + ".db";
            fullpath = fullpath + str;
            return str;
        }

        public bool Add(string name, string surname, string birthdate, string birthplace)
        {
            bool bRes = false;
            string path = "";
            string dbname = RandomDBname(ref path);
            // Draws again until the path names no existing file, so a new patient does not take
            // over a file that already exists.
            while (File.Exists(path) == true)
                dbname = RandomDBname(ref path);
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    cmd.CommandText = "INSERT INTO patients (name, surname, birthdate, birthplace, dbname, deleted) VALUES (@name, @surname, @birthdate, @birthplace, @dbname, 'F');";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@name", name ?? "");
                    cmd.Parameters.AddWithValue("@surname", surname ?? "");
                    cmd.Parameters.AddWithValue("@birthdate", birthdate ?? "");
                    cmd.Parameters.AddWithValue("@birthplace", birthplace ?? "");
                    cmd.Parameters.AddWithValue("@dbname", dbname);
                    int rows = cmd.ExecuteNonQuery();
                    // The insert alone does not make Add return true; DBtherapies must also create
                    // the personal database. If that creation fails, the row stays in patients but
                    // the result is false.
                    if (rows > 0)
                    {
                        DBtherapies dbt = new DBtherapies();
                        bRes = dbt.GenerateNew(dbname);
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return bRes;
        }

        /// <summary>
        /// Updates the four fields of the row with the given id and leaves dbname and deleted
        /// unchanged. It returns true only if a row matched, so an unknown id gives false.
        /// </summary>
        public bool Modify(string id, string name, string surname, string birthdate, string birthplace)
        {
            bool bRes = false;
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    cmd.CommandText = "UPDATE patients SET name=@name, surname=@surname, birthdate=@birthdate, birthplace=@birthplace WHERE id=@id;";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@name", name ?? "");
                    cmd.Parameters.AddWithValue("@surname", surname ?? "");
                    cmd.Parameters.AddWithValue("@birthdate", birthdate ?? "");
                    cmd.Parameters.AddWithValue("@birthplace", birthplace ?? "");
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    int rows = cmd.ExecuteNonQuery();
                    if (rows > 0)
                    {
                        bRes = true;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            return bRes;
        }

        /// <summary>
        /// Soft delete: sets deleted to 'T' so Count and Search skip the row. The row and its
        /// personal database file stay in place.
        /// </summary>
        public void SetDeleted(string id)
        {
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    cmd.CommandText = "UPDATE patients SET deleted='T' WHERE id=@id;";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    cmd.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                }
            }
        }

        /// <summary>
        /// Hard delete: reads the row to find dbname, deletes that file, then deletes the row. An
        /// id with no row does nothing.
        /// </summary>
        public void Delete(string id)
        {
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    cmd.CommandText = "SELECT * FROM patients WHERE id=@id;";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@id", id ?? "");
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        string dbfile = GeneratePath() + reader["dbname"];
                        // to delete personal database
                        try
                        {
                            // A failure to delete the file is caught here, so the row is still
                            // removed afterwards.
                            File.Delete(dbfile);
                        }
                        catch (Exception ex)
                        {
                        }
                        // The reader must be closed before the same command can run the DELETE.
                        reader.Close();
                        cmd.CommandText = "DELETE FROM patients WHERE id=@id;";
                        cmd.ExecuteNonQuery();
                    }
                }
                catch (SQLiteException ex)
                {
                }
            }
        }

        /// <summary>
        /// Creates the users, patients and options tables in one transaction, then inserts version
        /// 1 into options. It returns true only if that insert added a row. The tables use IF NOT
        /// EXISTS, but the insert has no such check.
        /// </summary>
        public bool GenerateNew()
        {
            bool bRes = false;
            if (bOpened == true)
            {
                try
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.db_conn);
                    // The deleted column holds the text 'F' or 'T', as written by Add and
                    // SetDeleted, and dbname holds only a file name.
                    cmd.CommandText = @"BEGIN TRANSACTION;
                    CREATE TABLE IF NOT EXISTS `users` (
	                    `id`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
	                    `login`	TEXT NOT NULL UNIQUE,
	                    `password`	TEXT NOT NULL
                    );
                    CREATE TABLE IF NOT EXISTS `patients` (
	                    `id`	INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT UNIQUE,
	                    `name`	TEXT NOT NULL,
	                    `surname`	TEXT NOT NULL,
	                    `birthdate`	TEXT NOT NULL,
	                    `birthplace`	TEXT NOT NULL,
	                    `dbname`	TEXT NOT NULL,
	                    `deleted`	TEXT NOT NULL
                    );
                    CREATE TABLE IF NOT EXISTS `options` (
	                    `version`	INTEGER NOT NULL
                    );
                    COMMIT;";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "INSERT INTO options (version) VALUES (1);";
                    int rows = cmd.ExecuteNonQuery();
                    if (rows > 0)
                    {
                        bRes = true;
                    }
                    cmd.Dispose();
                }
                catch (SQLiteException ex)
                {
                }
            }
            return bRes;
        }
    }
}
