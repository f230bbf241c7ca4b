/*
 * Collects component name pairs in memory through AddComponent. Write then builds a new SQLite
 * database at a given path. Write creates a fixed set of tables, inserts version records, and for
 * each pair adds one ElCVISet row. It also adds two ElCVI rows, for the source and target version
 * keys, each with one ElCVIEntry holding a timestamp string. The _isCapturer flag decides which
 * columns hold the names and which key names are written.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using Community.CsharpSqlite.SQLiteClient;

namespace Elysium.ComponentLib
{
    public class IncrementalDb
    {
        // [2012/10/02 Support NewCapturer]
        private readonly string _sourceDirPath;
        /// <summary>
        /// Selects between the two column and key name schemes used in SourceColumnName,
        /// TargetColumnName, SourceVersionKeyName, TargetVersionKeyName and InsertCviSet.
        /// </summary>
        private readonly bool _isCapturer;
        /// <summary>
        /// May be null; AddComponent checks before calling it.
        /// </summary>
        private readonly Action<string> _notifyAction;      // For notify messages
        /// <summary>
        /// Filled by AddComponent and read only by Write. Entries are never removed, so calling
        /// Write again writes the same sets again.
        /// </summary>
        private readonly List<CviSet> _cviSetList = new List<CviSet>();

        // [2012/10/03 Support NewCapturer]
        public IncrementalDb(bool isCapturer, Action<string> notifyAction, string sourceDirPath = "")
        {
            _isCapturer = isCapturer;
            _notifyAction = notifyAction;
            _sourceDirPath = sourceDirPath;
        }

        public void AddComponent(string sourceName, string targetName, bool modified)
        {
            // Example message: AddComponent("s1", "t1", true) reports "Adding [m] component
            // s1->t1", and an unmodified pair shows "[-]".
            if (_notifyAction != null)
            {
                _notifyAction(
                String.Format("Adding [{0}] component {1}->{2}",
                    modified ? "m" : "-", sourceName, targetName));
            }

            // Each call adds a separate entry with no duplicate check, so repeated names produce
            // repeated rows.
            _cviSetList.Add(new CviSet()
            {
                SourceName = sourceName,
                TargetName = targetName,
                SourceModified = modified,
            });
        }

        /// <summary>
        /// Tables are created with plain CREATE TABLE and no IF NOT EXISTS, so the target file must
        /// not already contain them or the first statement throws.
        /// </summary>
        public void Write(string path)
        {
            using (var conn = new SqliteConnection("Version=3, uri=file:" + path))
            {
                conn.Open();

                // Table creation runs outside the transaction. If an insert fails, disposing the
                // uncommitted transaction rolls back the rows, but the empty tables remain.
                CreateTables(conn);
                using (var tran = conn.BeginTransaction())
                {
                    InsertStaticRecords(conn);

                    foreach (CviSet cviSet in _cviSetList)
                    {
                        // The set row must be inserted first, because its row ID links both
                        // version rows to it.
                        long cviSetId = InsertCviSet(conn, cviSet);
                        InsertSourceCviEntry(conn, cviSet, cviSetId);
                        InsertTargetCviEntry(conn, cviSet, cviSetId);
                    }

                    tran.Commit();
                }
            }
        }

        private string SourceColumnName
        {
            // In capturer mode the source name goes to SourceCADFileName; otherwise it goes to
            // EPFName.
            get { return _isCapturer ? "SourceCADFileName" : "EPFName"; }
        }

        // [2012/10/03 Support NewCapturer]
        private string TargetColumnName
        {
            // In capturer mode the target name goes to EPFName; otherwise it goes to
            // TargetRelativePath.
            get { return _isCapturer ? "EPFName" : "TargetRelativePath"; }
        }

        private string SourceVersionKeyName
        {
            get { return _isCapturer ? "SourceVersion" : "EPFVersion"; }
        }

        private string TargetVersionKeyName
        {
            get { return _isCapturer ? "EPFVersion" : "TargetVersion"; }
        }

        private string TimePast
        {
            // A fixed past timestamp, used as the value for modified entries.
            get { return "Thu Dec 31 15:00:00 1970 GMT"; }
        }

        private string TimeFuture
        {
            get
            {
                // Only the year changes, and it is always next year, so the result is later than
                // the current local time. It is used as the value for unmodified entries.
                DateTime now = DateTime.Now;
                return string.Format("Tue Jun 03 22:50:00 {0} GMT",
                                     now.Year + 1);
            }
        }

        private long InsertCviSet(SqliteConnection conn, CviSet cviSet)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                // [2012/10/03 Support NewCapturer]
                StringBuilder cmdSb = new StringBuilder();
                // The column list and value list are built together so their counts match.
                // Capturer mode has nine columns and nine values. The other mode appends one more
                // column and one more empty literal, giving ten of each.
                cmdSb.Append(String.Format("INSERT INTO ElCVISet ('{0}', '{1}', 'SourceCADFilePath', 'ComponentType', ",
                                           SourceColumnName, TargetColumnName));
                if (!_isCapturer)
                {
                    // Only NewTranslator
                    cmdSb.Append("'SourceCADFileName', ");
                }
                cmdSb.Append("'ValidFileName', 'TargetRelativePath', 'RunName', 'ConfigurationA', 'ConfigurationB') ");
                cmdSb.Append("values(?, ?, ?, ?, '', '', '', '', ''");
                if (!_isCapturer)
                {
                    // Only NewTranslator
                    cmdSb.Append(", ''");
                }
                cmdSb.Append(")");
                cmd.CommandText = cmdSb.ToString();

                // The ? placeholders are positional, so values bind in the order the parameters
                // are added; the parameter names don't affect binding.
                cmd.Parameters.Add(new SqliteParameter("source_name", DbType.String));
                cmd.Parameters.Add(new SqliteParameter("target_name", DbType.String));
                cmd.Parameters.Add(new SqliteParameter("source_path", DbType.String));
                cmd.Parameters.Add(new SqliteParameter("component_type", DbType.Int32));

                cmd.Parameters[0].Value = cviSet.SourceName;
                cmd.Parameters[1].Value = cviSet.TargetName;
                // Every set row gets the directory given to the constructor, which defaults to an
                // empty string.
                cmd.Parameters[2].Value = _sourceDirPath;
                cmd.Parameters[3].Value = 1;
                cmd.ExecuteNonQuery();

                // Returns the ID of the row just inserted into ElCVISet, which the caller passes
                // to both version inserts.
                return conn.LastInsertRowId;
            }
        }

        private void InsertSourceCviEntry(SqliteConnection conn, CviSet cviSet,
                                          long cviSetId)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                // Writes the source version record in two steps: an ElCVI row keyed by
                // SourceVersionKeyName, then one ElCVIEntry under it.
                cmd.CommandText =
                    "INSERT INTO ElCVI ('ElCVISetID', 'Key', 'RemasteringMode') values(?, ?, 0)";

                cmd.Parameters.Add(new SqliteParameter("cvi_set_id", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("component_type", DbType.String));

                cmd.Parameters[0].Value = cviSetId;
                cmd.Parameters[1].Value = SourceVersionKeyName;
                cmd.ExecuteNonQuery();

                long cviId = conn.LastInsertRowId;
                // The same command object is reused, so the old parameters are cleared before
                // three new ones are bound for the entry insert.
                cmd.Parameters.Clear();
                cmd.CommandText =
                    "INSERT INTO ElCVIEntry ('ElCVIID', 'Key', 'Value') values(?, ?, ?)";

                cmd.Parameters.Add(new SqliteParameter("cvi_id", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("key", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("value", DbType.String));

                cmd.Parameters[0].Value = cviId;
                cmd.Parameters[1].Value = 0;
                // A modified source gets the past timestamp and an unmodified one gets the future
                // timestamp. For example, AddComponent(..., true) stores TimePast.
                cmd.Parameters[2].Value = cviSet.SourceModified ? TimePast : TimeFuture;
                cmd.ExecuteNonQuery();
            }
        }

        private void InsertTargetCviEntry(SqliteConnection conn, CviSet cviSet,
                                          long cviSetId)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                // Same two-step insert as the source record, but keyed by TargetVersionKeyName.
                cmd.CommandText =
                    "INSERT INTO ElCVI ('ElCVISetID', 'Key', 'RemasteringMode') values(?, ?, 0)";

                cmd.Parameters.Add(new SqliteParameter("cvi_set_id", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("component_type", DbType.String));

                cmd.Parameters[0].Value = cviSetId;
                cmd.Parameters[1].Value = TargetVersionKeyName;
                cmd.ExecuteNonQuery();

                long cviId = conn.LastInsertRowId;
                cmd.Parameters.Clear();
                cmd.CommandText =
                    "INSERT INTO ElCVIEntry ('ElCVIID', 'Key', 'Value') values(?, ?, ?)";

                cmd.Parameters.Add(new SqliteParameter("cvi_id", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("key", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("value", DbType.String));

                cmd.Parameters[0].Value = cviId;
                cmd.Parameters[1].Value = 0;
                // TargetModified is always false, so every target entry stores TimeFuture.
                cmd.Parameters[2].Value = cviSet.TargetModified ? TimePast : TimeFuture;
                cmd.ExecuteNonQuery();
            }
        }

        private void InsertStaticRecords(SqliteConnection conn)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                // The parameters added for ElDBVersion are kept and given new values for the
                // ElDBBackupVersion insert, so both inserts share one command.
                cmd.CommandText =
                    "INSERT INTO ElDBVersion ('Major', 'Minor', 'ReleaseNo') " +
                        "values(?, ?, ?)";
                cmd.Parameters.Add(new SqliteParameter("major", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("minor", DbType.Int32));
                cmd.Parameters.Add(new SqliteParameter("release_no", DbType.Int32));
                cmd.Parameters[0].Value = 8;
                cmd.Parameters[1].Value = 1;
                cmd.Parameters[2].Value = 0;
                cmd.ExecuteNonQuery();

                cmd.CommandText =
                    "INSERT INTO ElDBBackupVersion ('Major', 'Minor', 'ReleaseNo') " +
                        "values(?, ?, ?)";
                cmd.Parameters[0].Value = 1;
                cmd.Parameters[1].Value = 0;
                cmd.Parameters[2].Value = 0;
                cmd.ExecuteNonQuery();
            }
        }

        private void CreateTables(SqliteConnection conn)
        {
            using (DbCommand cmd = conn.CreateCommand())
            {
                // Creates all nine tables. Only ElCVI, ElCVIEntry, ElCVISet, ElDBVersion and
                // ElDBBackupVersion receive rows from this class.
                cmd.CommandText = "CREATE TABLE ElCVI (ID INTEGER PRIMARY KEY AUTOINCREMENT, ElCVISetID INTEGER, Key TEXT, RemasteringMode INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElCVIEntry (ID INTEGER PRIMARY KEY AUTOINCREMENT, ElCVIID INTEGER, Key INTEGER, Value TEXT)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElCVISet (ID INTEGER PRIMARY KEY AUTOINCREMENT, EPFName TEXT COLLATE NOCASE, ValidFileName TEXT COLLATE NOCASE, SourceCADFileName TEXT COLLATE NOCASE, TargetRelativePath TEXT COLLATE NOCASE, SourceCADFilePath TEXT COLLATE NOCASE, ComponentType INTEGER, RunName TEXT, ObsoleteStatus INTEGER DEFAULT 0, Behavior INTEGER DEFAULT 0, ProcessStatus INTEGER DEFAULT 0,ConfigurationA TEXT, ConfigurationB TEXT)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElDBBackupVersion (ID INTEGER PRIMARY KEY AUTOINCREMENT, Major INTEGER, Minor INTEGER, ReleaseNo INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElDBVersion (ID INTEGER PRIMARY KEY AUTOINCREMENT, Major INTEGER, Minor INTEGER, ReleaseNo INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElDescendant (ID INTEGER PRIMARY KEY AUTOINCREMENT, OwnerID INTEGER, DescendantID INTEGER)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElLastBackup(ComputerName TEXT COLLATE NOCASE, UserName TEXT COLLATE NOCASE, Date TEXT COLLATE NOCASE, BackupDir TEXT COLLATE NOCASE)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElLastTranslatedFile (ComputerName TEXT COLLATE NOCASE, UserName TEXT COLLATE NOCASE, Date TEXT COLLATE NOCASE, ExtraA TEXT COLLATE NOCASE, ExtraB TEXT COLLATE NOCASE)";
                cmd.ExecuteNonQuery();

                cmd.CommandText = "CREATE TABLE ElRelativePath (ID INTEGER PRIMARY KEY AUTOINCREMENT, RelativePath TEXT COLLATE NOCASE, OriginType INTEGER)";
                cmd.ExecuteNonQuery();
            }
        }
    }

    // [2012/10/03 Support NewCapturer]
    internal class CviSet
    {
        public string SourceName { get; set; }
        public string TargetName { get; set; }
        public bool SourceModified { get; set; }
        /// <summary>
        /// Always returns false, so InsertTargetCviEntry never takes the modified branch.
        /// </summary>
        public bool TargetModified { get { return false; } }    // now, always assume target was not modified.
    }
}
