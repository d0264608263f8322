using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using Ionic.Zip;
namespace SQLWrapperdll
{
    /// <summary>
    /// All command-writing methods of this class use the same SQLcmd.txt path under sApploc, and
    /// the Do*Backup and restore methods read shared error files there. One operation's command
    /// file is therefore replaced by the next one's, and steps are meant to run one after another
    /// on a single instance.
    /// </summary>
    public class SQLDetails
    {
        /// <summary>
        /// Set to true only by ExecuteShellforSQLExchange, when Checkforcancel reports a cancel
        /// request and the child process is killed. DoFullBackup, DoINCBackup, DoDIffBackup and
        /// DoLogBackup treat a true value as failure even when the expected output file exists.
        /// SQLDBbackup and Restoredatabase set it back to false before starting work.
        /// </summary>
        private bool nchkcancel;
        /// <summary>
        /// True while a restore runs: Restoredatabase sets it and SQLDBbackup clears it. While it
        /// is true, Checkforcancel returns false without reading the cancel file, so restore steps
        /// launched through ExecuteShellforSQLExchange, such as restorerecovery, cannot be
        /// cancelled.
        /// </summary>
        private bool nrestore;
        /// <summary>
        /// App-local base folder whose IBCOMMON subfolder holds SQLtrace.txt, SQLcmd.txt and the
        /// error and status files. The entry methods fill it through getlocalapp; before that it is
        /// empty, so traces and command paths begin with "\IBCOMMON".
        /// </summary>
        private string sApploc = "";
        // INI files through IDComponent's own reader and writer (no kernel32 profile API under Mono)
        private static long WritePrivateProfileString(string section, string key, string val, string filePath) => IDComponent.Utility.Util.WriteIniValue(filePath, section, key, val) ? 1 : 0;
        /// <summary>
        /// Clears retVal, stores the value found by the INI reader, or def when the reader returns
        /// null, and returns the stored length. The size argument is not applied. Callers test
        /// retVal against "" to detect a missing or empty key, so a key stored with an empty value
        /// looks the same as a missing one.
        /// </summary>
        private static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath) => retVal.Clear().Append(IDComponent.Utility.Util.ReadIniValue(filePath, section, key) ?? def).Length;
       
        /// <summary>
        /// To get if the Databases are backup size
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="backuppath"></param>
        /// <param name="schduletype"></param>
        /// <param name="arrDataBases"></param>
        /// 
        public long GetDBCompressedSize(string servername, string username, string password, string backuppath, string schduletype, List<string> arrDataBases)
        {
            // Running byte total. Databases that would get a full backup add the reserved size
            // reported by sp_spaceused; the others add their changed extents converted to bytes.
            // On any outer exception the partial total reached so far is returned.
            long dbsize = 0;
            
            // Sets the shared app path first, so traces from this method and from the GetDBdetails
            // and checkstatus calls it makes land in the app-local IBCOMMON folder.
            sApploc = getlocalapp();
            try
            {
              
               
                string strConnectionInfo = "";
                // SQL authentication is used only when both user name and password are non-empty;
                // if either is empty the connection falls back to integrated security and the
                // password is ignored. GetDBdetails, Getsimplerecoverymodel and WriteDBdetails
                // build their connection strings the same way.
                if ( username.Length >= 1 && password.Length >= 1 )
                {
                    strConnectionInfo = string.Format("server={0};uid={1};pwd={2}", servername, username, password);
                    writetrace("Connection string with username  " + username, sApploc);
                }
                else
                {
                    strConnectionInfo = string.Format("server={0};Integrated Security=SSPI", servername);
                    writetrace("Connection string without user  ", sApploc);
                }
                // Two disjoint lists: databases whose next backup would be full, and all others,
                // which are measured by changed extents instead of total size.
                List<string> backupFullList = new List<string>();
                List<string> backupDiffList = new List<string>();
                // Classifies each database the same way SQLDBbackup would. GetDBdetails first
                // refreshes Sqlbackup.ini with the server's backup history, then checkstatus
                // compares it with the per-database Sqldb.ini. GetDBdetails reads all databases of
                // the server on each pass, so every pass rewrites every section.
                foreach (string database in arrDataBases)
                {
                    //get the dbdetails
                    if (!GetDBdetails(servername, username, password, backuppath + "\\"))
                    {
                        // backuppath is passed with a trailing backslash because GetDBdetails
                        // appends "Sqlbackup.ini" straight onto it. A failed refresh is only
                        // traced; checkstatus still runs on whatever Sqlbackup.ini already
                        // contains.
                        writetrace("Unable to get DBdetails " + database, sApploc);

                    }
                    string recoverymodel = "";
                    // checkstatus returns "FULLBACKUP" or "INCREMENTALDIFF". Only the full value,
                    // compared without case, puts a database in the full list. The recovery model
                    // it reports through the ref argument is not used here.
                    string backuptype = checkstatus(servername, database, backuppath, schduletype, ref recoverymodel);
                    if ( backuptype.ToLower() == "fullbackup" )
                    {
                        // System databases, first backups and any broken chain all end up here,
                        // because checkstatus returns the full value for each of those cases.
                        backupFullList.Add(database);
                    }
                    else if ( backuptype.ToLower() != "fullbackup" )
                    {
                        // Because this branch is the exact complement of the one above, each
                        // database lands in exactly one of the two lists.
                        backupDiffList.Add(database);
                    }

                }
                //For full backup databases
                foreach ( string database in backupFullList )
                {
                    // Each full-backup database gets its own connection, and an error on one of
                    // them is traced without stopping the others.
                    try
                    {
                        // The database name is wrapped in double quotes with any embedded quote
                        // doubled, so USE reads it as a single delimited identifier even when it
                        // contains spaces or brackets. sp_spaceused without arguments then reports
                        // on that database.
                        string sqlquerystring = @"use """ + database.Replace("\"", "\"\"") + @""" EXEC sp_spaceused";
                        writetrace("full backup sqlquerystring: " + sqlquerystring, sApploc);
                        using ( SqlConnection connection = new SqlConnection(strConnectionInfo) )
                        {
                            connection.Open();
                            using ( SqlCommand command = new SqlCommand(sqlquerystring, connection) )
                            {
                                using ( SqlDataReader reader = command.ExecuteReader() )
                                {
                                    string sSpace = "";
                                    // sp_spaceused with no object name returns two result sets.
                                    // NextResult skips the first one (name, size and unallocated
                                    // space), so column 0 of the rows read below is the reserved
                                    // size, a string such as "2624 KB".
                                    reader.NextResult();
                                    while ( reader.Read() )
                                    {
                                        try
                                        {
                                            sSpace = reader.GetString(0);
                                            if ( !String.IsNullOrEmpty(sSpace) )
                                            {
                                                // Splits "<number> <unit>" on a single space.
                                                // Example: "2624 KB" gives 2624 * 1024 = 2,686,976
                                                // bytes, and "3 MB" gives 3 * 1024 * 1024 =
                                                // 3,145,728 bytes. A value without a space makes
                                                // sArr[1] throw, and the empty catch skips that row.
                                                string[] sArr = sSpace.Split(' ');
                                                if ( sArr[1].EndsWith("KB") )
                                                {
                                                    dbsize = dbsize + Convert.ToInt64(sArr[0]) * 1024;
                                                }
                                                else if ( sArr[1].EndsWith("MB") )
                                                {
                                                    dbsize = dbsize + Convert.ToInt64(sArr[0]) * 1024 * 1024;
                                                }
                                                else if ( sArr[1].EndsWith("GB") )
                                                {
                                                    dbsize = dbsize + Convert.ToInt64(sArr[0]) * 1024 * 1024 * 1024;
                                                }
                                                else
                                                {
                                                    // Any unit other than KB, MB or GB is added as a
                                                    // plain byte count.
                                                    dbsize = dbsize + Convert.ToInt64(sArr[0]);
                                                }
                                            }
                                        }
                                        catch ( Exception ) { }
                                    }
                                }
                            }
                            // The using block would close the connection anyway; the explicit
                            // Close only releases it a little earlier.
                            connection.Close();
                        }

                    }
                    catch ( Exception e1 )
                    {
                        writetrace("Error in GetDBCompressedSize:FullBackup" + e1.ToString(), sApploc);
                    }
                }
                //For differential databases
                if ( backupDiffList.Count > 0 )
                {
                    // The helper returns a count of changed extents. An extent is eight 8 KB
                    // pages, so multiplying by 64 * 1024 gives bytes. Example: 100 changed extents
                    // become 100 * 65,536 = 6,553,600 bytes, which are added to the full-backup
                    // sizes.
                    long dbsize1 = GetDifferentialBackupSize(strConnectionInfo, backupDiffList);
                    dbsize1 = dbsize1 * 64 * 1024;
                    dbsize = dbsize + dbsize1;
                }
            }
            catch ( Exception e1 )
            {
                // Exceptions before or between the loops, such as from checkstatus, end the method
                // here with whatever total was reached.
                writetrace("Error in GetDBCompressedSize" + e1.ToString(), sApploc);
            }
            return dbsize;
        }
        /// <summary>
        /// To get if the differential size size
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="arrDataBases"></param>
        public long GetDifferentialBackupSize(string connectionString, List<string> arrDataBases)
        {
            // Accumulates the ChangedExtents column for the requested databases;
            // GetDBCompressedSize turns that count into bytes.
            int totalChunksDpended = 0;
            try
            {
                // One batch on a single connection, so the temp tables last for the whole run.
                // #Info takes each ROWS file of every ONLINE database and turns size, given in 8
                // KB pages, into extents with /8. A recursive CTE starts at the page number in
                // @GAM and adds a fixed interval while still inside the file, building one DBCC
                // PAGE ... WITH TABLERESULTS command per position; MAXRECURSION 200 caps the
                // recursion depth. The commands are concatenated into @cmd and executed, filling
                // #DBCCPage in order. Rows valued CHANGED under a DIFF_MAP parent then become page
                // ranges in #Info2.
                string query =  " CREATE TABLE #Info ([DatabaseId] INT, [FileId] INT, [SizeExtents] INT) " +
                                "CREATE TABLE #DBCCPage ([Id] INT IDENTITY(1,1), [ParentObject] VARCHAR (100), [Object] VARCHAR (100), [Field] VARCHAR (100), [VALUE] VARCHAR (100)) " +
                                "CREATE TABLE #Info2 ([DatabaseId] INT, [FirstExtent] INT, [SecondExtent] INT) " +
                                "" +
                                "INSERT INTO #Info([DatabaseId], [FileId], [SizeExtents]) " +
                                "SELECT [master].[sys].[master_files].[database_id], [file_id], [size]/8 " +
                                "FROM [master].[sys].[master_files] " +
                                "INNER JOIN sys.databases " +
                                "on [master].[sys].[master_files].state_desc = sys.databases.state_desc " +
                                "and [master].[sys].[master_files].database_id = sys.databases.database_id " +
                                "WHERE [master].[sys].[master_files].[type_desc] = 'ROWS' " +
                                "AND sys.databases.[state_desc] = 'ONLINE' " +
                                "" +
                                "DECLARE @GAM INT " +
                                "SET @GAM = 6 " +
                                "" +
                                "DECLARE @cmd VARCHAR(MAX) " +
                                "SET @cmd = '' " +
                                ";WITH [DBCC] AS ( " +
                                "   SELECT [DatabaseId], [FileId], [SizeExtents], 0 [ExtentId], @GAM [PageId], 'DBCC PAGE('+CAST([DatabaseId] AS VARCHAR)+','+CAST([FileId] AS VARCHAR)+','+CAST(@GAM AS VARCHAR)+',3) WITH TABLERESULTS' [Command] " +
                                "     FROM #Info " +
                                "   UNION ALL " +
                                "   SELECT [DatabaseId], [FileId], [SizeExtents], [ExtentId]+511232, [ExtentId]+511232+@GAM, 'DBCC PAGE('+CAST([DatabaseId] AS VARCHAR)+','+CAST([FileId] AS VARCHAR)+','+CAST([ExtentId]+511232+@GAM AS VARCHAR)+',3) WITH TABLERESULTS' " +
                                "     FROM [DBCC] " +
                                "    WHERE [ExtentId] + 511232 < SizeExtents * 8) " +
                                "SELECT @cmd = @cmd + 'INSERT #DBCCPage EXEC('''+[Command]+''');' " +
                                "  FROM [DBCC] " +
                                "ORDER BY [SizeExtents] DESC, [DatabaseId], [FileId], [ExtentId], [PageId] " +
                                "OPTION (MAXRECURSION 200) " +
                                "EXEC (@cmd) " +
                                "" +
                                "CREATE INDEX [IX_DBCCPage_Field_Id] ON #DBCCPage([Field], [Id]) " +
                                "CREATE INDEX [IX_DBCCPage_VALUE_ParentObject] ON #DBCCPage([VALUE], [ParentObject]) " +
                                "" +
                                "DECLARE @VALUE VARCHAR(14), @ParentObject VARCHAR(9) " +
                                "SET @VALUE = '    CHANGED' " +
                                "SET @ParentObject = 'DIFF_MAP%' " +
                                "INSERT INTO #Info2 " +
                                "SELECT [dbid].[Id] [DatabaseId], " +
                                "      REPLACE(RIGHT(LEFT([pages].[Field], CHARINDEX('-', [pages].[Field]) - 1), CHARINDEX('-', [pages].[Field]) - CHARINDEX(':', [pages].[Field]) - 1), ')', '') [FirstPage], " +
                                "      REPLACE(RIGHT(RIGHT([pages].[Field], CHARINDEX('-', [pages].[Field]) - 1), CHARINDEX(':', REVERSE([pages].[Field])) - 1), ')', '') [SecondPage] " +
                                "   FROM #DBCCPage [pages] " +
                                "INNER JOIN #DBCCPage [dbid] ON [dbid].[Id] = (SELECT MAX([Id]) FROM #DBCCPage WHERE [Field] = 'bdbid' AND [Id] < [pages].[Id]) " +
                                "   WHERE [pages].[VALUE] = @VALUE " +
                                "   AND [pages].[ParentObject] LIKE @ParentObject " +
                                "" +
                                "UPDATE [i] " +
                                "   SET [i].[DatabaseId] = [pages].[VALUE] " +
                                " FROM #Info2 [i] " +
                                "INNER JOIN #DBCCPage [pages] ON [pages].[Id] = [i].[DatabaseId] " +
                                "" +
                                ";WITH [results] AS ( " +
                                "   SELECT [DatabaseId], SUM([SizeExtents]) [TotalExtents], " +
                                "         (SELECT SUM(CASE [SecondExtent] WHEN 0 THEN 1 ELSE ([SecondExtent] - [FirstExtent]) / 8 + 1 END) FROM #Info2 [i] WHERE [i].[DatabaseId] = [i2].[DatabaseId]) [ChangedExtents] " +
                                "     FROM #Info [i2] " +
                                "   GROUP BY [DatabaseId]) " +
                                "SELECT [DatabaseId], DB_NAME([DatabaseId]) [DatabaseName], [TotalExtents], [ChangedExtents], ROUND((CONVERT(FLOAT, [ChangedExtents]) / CONVERT(FLOAT, [TotalExtents])) * 100, 2) [PercentChanged] " +
                                "  FROM [results] " +
                                "ORDER BY [PercentChanged] DESC, [DatabaseId] " +
                                "" +
                                "DROP TABLE #DBCCPage " +
                                "DROP TABLE #Info " +
                                "DROP TABLE #Info2";

                // In the query, each CHANGED row's Field is cut into two page numbers, the text
                // between the first colon and the dash and the text after the last colon, with ')'
                // removed. ChangedExtents counts 1 when the second is 0 and otherwise (second -
                // first) / 8 + 1, so a range from page 0 to page 24 counts 24 / 8 + 1 = 4 extents.
                // #Info2.DatabaseId first holds the #DBCCPage Id of the nearest earlier bdbid row;
                // the UPDATE swaps it for that row's VALUE, the database id.
                using ( SqlConnection connection = new SqlConnection(connectionString) )
                {
                    connection.Open();
                    using ( SqlCommand command = new SqlCommand(query, connection) )
                    {
                        try
                        {
                            // The final SELECT returns DatabaseId, DatabaseName, TotalExtents,
                            // ChangedExtents and PercentChanged in that order, so index 1 is the
                            // name and index 3 the changed-extent count read below.
                            SqlDataReader reader = command.ExecuteReader(CommandBehavior.Default);
                            // A query that yields no rows leaves the total at 0.
                            if ( reader.HasRows )
                            {
                                string databaseName = "";

                                while ( reader.Read() )
                                {
                                    try
                                    {
                                        // A database with no changed ranges gets a NULL
                                        // ChangedExtents, because its subquery sums no rows;
                                        // GetInt32 then throws and the empty catch makes it add 0.
                                        // The name match uses List.Contains, so it is exact and
                                        // case-sensitive.
                                        databaseName = reader.GetString(1);
                                        if ( arrDataBases.Contains(databaseName) )
                                        {
                                            totalChunksDpended = totalChunksDpended + reader.GetInt32(3);
                                        }
                                    }
                                    catch ( Exception ) { }
                                }
                            }
                        }
                        catch ( Exception ) { }
                    }
                    connection.Close() ;
                }
            }
            catch ( Exception e1 )
            {
                writetrace("Error in GetDifferentialBackupSize" + e1.ToString(), sApploc);
            }
            // Returns 0 when the connection or batch fails. The trace goes under sApploc as the
            // caller last set it.
            return totalChunksDpended;
        }
        /// <summary>
        /// To get the databse details
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="backuppath"></param>
        /// <returns></returns>
        public bool GetDBdetails(string servername, string username,string password, string backuppath)
        {
            // Becomes true once at least one database row has been written. A server that returns
            // no rows, or any connection or query failure, leaves it false.
            bool bsuccess = false;
            try
            {
                string strConnectionInfo = "";                
                // Same credential rule as in GetDBCompressedSize.
                if ( username.Length >= 1 && password.Length >= 1 )
                {
                    strConnectionInfo = string.Format("server={0};uid={1};pwd={2}", servername, username, password);
                    writetrace("Connection string with username  " + username, sApploc);
                }
                else
                {
                    strConnectionInfo = string.Format("server={0};Integrated Security=SSPI", servername);
                    writetrace("Connection string without user  ", sApploc);
                }
                // Yields one row per database: the PIVOT groups the joined rows by name, state and
                // recovery model and turns the latest backup_finish_date of each backupset type, D
                // (full), I (differential) and L (log), into three columns. A database with no
                // history in msdb gets NULL in all three.
                string sqlquerystring =
                        @"SELECT  name ,
            recovery_model_desc ,
            state_desc ,
            D AS 'Last Full Backup' ,
            I AS 'Last Differential Backup' ,
            L AS 'Last log Backup'
    FROM    ( SELECT    db.name ,
                        db.state_desc ,
                        db.recovery_model_desc ,
                        type ,
                        backup_finish_date
              FROM      master.sys.databases db
                        LEFT OUTER JOIN msdb.dbo.backupset a ON a.database_name = db.name
            ) AS Sourcetable 
        PIVOT 
            ( MAX(backup_finish_date) FOR type IN ( D, I, L ) ) AS MostRecentBackup";


                using ( SqlConnection connection = new SqlConnection(strConnectionInfo) )
                {
                    connection.Open();
                    using ( SqlCommand command = new SqlCommand(sqlquerystring, connection) )
                    {
                        using ( SqlDataReader reader = command.ExecuteReader() )
                        {
                            string FullbkpTime = "";
                            string DiffbkpTime = "";
                            string LogbkpTime = "";
                            string colDblist = "";
                            string colRecoverymodel = "";
                            // Each row is written to its own section named "<server>-><database>".
                            // If GetString fails for the name or recovery model, the previous
                            // row's value stays, because these locals live outside the loop.
                            while ( reader.Read() )
                            {
                                try
                                {
                                    colDblist = reader.GetString(0);
                                }
                                catch ( Exception ) { }
                                try
                                {
                                    colRecoverymodel = reader.GetString(1);
                                }
                                catch ( Exception ) { }
                                try
                                {
                                    // A NULL date makes the cast from SqlDateTime throw, and the
                                    // catch stores "", so no earlier database's time carries over
                                    // into this section. Times are written with DateTime.ToString
                                    // in the current culture, and checkstatus later compares them
                                    // only as strings against the copies saved in Sqldb.ini.
                                    FullbkpTime = ( (DateTime)reader.GetSqlDateTime(3) ).ToString();
                                }
                                catch ( Exception ) { FullbkpTime = ""; }
                                try
                                {
                                    DiffbkpTime = ( (DateTime)reader.GetSqlDateTime(4) ).ToString();
                                }
                                catch ( Exception ) { DiffbkpTime = ""; }
                                try
                                {
                                    LogbkpTime = ( (DateTime)reader.GetSqlDateTime(5) ).ToString();
                                }
                                catch ( Exception ) { LogbkpTime = ""; }
                                // backuppath must already end with a separator, because
                                // "Sqlbackup.ini" is appended directly; SQLDBbackup and
                                // GetDBCompressedSize pass backuppath + "\\".
                                WritePrivateProfileString(servername + "->" + colDblist, "Recovery Model", colRecoverymodel, backuppath + "Sqlbackup.ini");
                                WritePrivateProfileString(servername + "->" + colDblist, "Log Backup Time", LogbkpTime, backuppath + "Sqlbackup.ini");
                                WritePrivateProfileString(servername + "->" + colDblist, "Diff Backup Time", DiffbkpTime, backuppath + "Sqlbackup.ini");
                                WritePrivateProfileString(servername + "->" + colDblist, "Full Backup Time", FullbkpTime, backuppath + "Sqlbackup.ini");
                                // Set inside the loop, so the result means that at least one
                                // section was written.
                                bsuccess = true;

                            }

                        }
                    }
                    connection.Close();
                }

            }
            catch ( Exception e1 )
            {
                bsuccess = false;
                // On failure a Connection=failure entry is written under a section named only by
                // the server, and the method returns false.
                WritePrivateProfileString(servername, "Connection", "failure", backuppath + "\\Sqlbackup.ini");
                writetrace("Error in GetDBdetails" + e1.ToString(), sApploc);
            }
            return bsuccess;
        }
        /// <summary>
        /// To get the recovery model simpleDB
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public List<string> Getsimplerecoverymodel(string servername, string username, string password)
        {
            // Traces go to the current sApploc; this method does not call getlocalapp itself.
            writetrace("Enetered Getsimplerecoverymodel ", sApploc);
            // Collects the names of databases whose recovery model reads "simple" without regard
            // to case. Any connection or query failure is only traced and returns the list as
            // collected so far, often empty.
            List<string> simplerecoverymodel = new List<string>();
            try
            {
                string strConnectionInfo = "";
                if ( username.Length >= 1 && password.Length >= 1 )
                {
                    strConnectionInfo = string.Format("server={0};uid={1};pwd={2}", servername, username, password);
                    writetrace("Connection string with username  " + username, sApploc);
                }
                else
                {
                    strConnectionInfo = string.Format("server={0};Integrated Security=SSPI", servername);
                    writetrace("Connection string without user  ", sApploc);
                }
                // Same pivot query as GetDBdetails; only the name and recovery model columns are
                // read here.
                string sqlquerystring = @"SELECT  name ,
            recovery_model_desc ,
            state_desc ,
            D AS 'Last Full Backup' ,
            I AS 'Last Differential Backup' ,
            L AS 'Last log Backup'
    FROM    ( SELECT    db.name ,
                        db.state_desc ,
                        db.recovery_model_desc ,
                        type ,
                        backup_finish_date
              FROM      master.sys.databases db
                        LEFT OUTER JOIN msdb.dbo.backupset a ON a.database_name = db.name
            ) AS Sourcetable 
        PIVOT 
            ( MAX(backup_finish_date) FOR type IN ( D, I, L ) ) AS MostRecentBackup";


                using ( SqlConnection connection = new SqlConnection(strConnectionInfo) )
                {
                    connection.Open();
                    using ( SqlCommand command = new SqlCommand(sqlquerystring, connection) )
                    {
                        using ( SqlDataReader reader = command.ExecuteReader() )
                        {
                            string colDblist = "";
                            while ( reader.Read() )
                            {
                                try
                                {
                                    colDblist = reader.GetString(0);
                                }
                                catch ( Exception ) { }
                                try
                                {
                                    // Each database gives one row, so a name is added at most once
                                    // unless the name read above failed and kept the previous
                                    // row's value.
                                    if ( reader.GetString(1).ToString().ToLower() == "simple" )
                                    {
                                        simplerecoverymodel.Add(colDblist);
                                    }
                                }
                                catch ( Exception ) { }
                            }
                        }
                    }
                    connection.Close();
                }

            }
            catch ( Exception e1 )
            {
                writetrace("Error in retriveing recovery model database" + e1.ToString(), sApploc);
            }
            return simplerecoverymodel;
        }
        /// <summary>
        /// To write databse details in the ini file
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="database"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="backuppath"></param>
        /// <param name="schduletype"></param>
        /// <returns></returns>
        public bool WriteDBdetails(string servername, string database, string username, string password, string backuppath, string schduletype)
        {
            // bsuccess reports that a Sqldb.ini was written. bdb records whether the server
            // returned a row whose name equals database exactly, with case-sensitive string
            // equality.
            bool bsuccess = false;
            bool bdb = false;
            try
            {
                // Traces go to the current sApploc; the backup entry methods set it before calling
                // here.
                writetrace("Entered into SQLDetails.WriteDBdetails()", sApploc);
                string strConnectionInfo = "";
                
                if ( username.Length >= 1 && password.Length >= 1 )
                {
                    strConnectionInfo = string.Format("server={0};uid={1};pwd={2}", servername, username, password);
                    writetrace("Connection string with username  " + username, sApploc);
                }
                else
                {
                    strConnectionInfo = string.Format("server={0};Integrated Security=SSPI", servername);
                    writetrace("Connection string without user  ", sApploc);
                }
                // Same pivot query as GetDBdetails; the loop below stops at the first row for the
                // requested database.
                string sqlquerystring =
                        @"SELECT  name ,
            recovery_model_desc ,
            state_desc ,
            D AS 'Last Full Backup' ,
            I AS 'Last Differential Backup' ,
            L AS 'Last log Backup'
    FROM    ( SELECT    db.name ,
                        db.state_desc ,
                        db.recovery_model_desc ,
                        type ,
                        backup_finish_date
              FROM      master.sys.databases db
                        LEFT OUTER JOIN msdb.dbo.backupset a ON a.database_name = db.name
            ) AS Sourcetable 
        PIVOT 
            ( MAX(backup_finish_date) FOR type IN ( D, I, L ) ) AS MostRecentBackup";


                using ( SqlConnection connection = new SqlConnection(strConnectionInfo) )
                {
                    connection.Open();
                    using ( SqlCommand command = new SqlCommand(sqlquerystring, connection) )
                    {
                        using ( SqlDataReader reader = command.ExecuteReader() )
                        {
                            string FullbkpTime = "";
                            string DiffbkpTime = "";
                            string LogbkpTime = "";
                            string colDblist = "";
                            string colRecoverymodel = "";
                            // Rows are read until the requested database is found and written;
                            // other rows are passed over.
                            while ( reader.Read() )
                            {
                                try
                                {
                                    colDblist = reader.GetString(0);
                                    // Rows for other databases are skipped before any of their
                                    // values are read, so the recovery model and the three times
                                    // stay "" unless the match is found.
                                    if ( colDblist != database )
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        bdb = true;
                                    }
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in SQLDetails.WriteDBdetails1: " + e1.ToString(), sApploc);
                                }
                                try
                                {
                                    colRecoverymodel = reader.GetString(1);
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in SQLDetails.WriteDBdetails2: " + e1.ToString(), sApploc);
                                }
                                try
                                {
                                    // Unlike GetDBdetails, a NULL time here leaves the variable at
                                    // its initial "" and traces the exception instead of resetting
                                    // it in the catch.
                                    FullbkpTime = ( (DateTime)reader.GetSqlDateTime(3) ).ToString();
                                }
                                catch ( Exception e1)
                                {
                                    writetrace("Error in SQLDetails.WriteDBdetails3: " + e1.ToString(), sApploc);
                                }
                                try
                                {
                                    DiffbkpTime = ( (DateTime)reader.GetSqlDateTime(4) ).ToString();
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in SQLDetails.WriteDBdetails4: " + e1.ToString(), sApploc);
                                }
                                try
                                {
                                    LogbkpTime = ( (DateTime)reader.GetSqlDateTime(5) ).ToString();
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in SQLDetails.WriteDBdetails5: " + e1.ToString(), sApploc);
                                }
                                // Backup count for the per-database Sqldb.ini: the stored Count
                                // plus one, or 1 when the key is missing or empty. Example:
                                // Count=3 becomes 4. A non-numeric Count makes Convert.ToInt32
                                // throw into the outer catch, and the method returns false without
                                // writing anything.
                                int ncount = 1;
                                StringBuilder sBackupCount = new StringBuilder(1020);
                                string strtservername = "";
                                // An instance name such as "SRV\INST" becomes the folder name "SRV
                                // INST", matching the folder that SQLDBbackup and the Do*Backup
                                // methods create. INI section names keep the original server name
                                // with its backslash.
                                if ( servername.Contains("\\") )
                                {
                                    strtservername = servername.Replace("\\", " ");
                                }
                                else
                                {
                                    strtservername = servername;
                                }
                                // Per-database INI path: <backuppath>\<server
                                // folder>\<database>\Sqldb.ini. This path is also where
                                // checkstatus, getdbstatus and the Do*Backup methods look for the
                                // file.
                                string sSqlDbIni = backuppath + "\\" + strtservername + "\\" + colDblist + "\\Sqldb.ini";
                                if ( !File.Exists(sSqlDbIni) )
                                {
                                    ncount = 1;
                                }
                                // Reading Count before writing lets each successful run raise it
                                // by exactly one.
                                GetPrivateProfileString("Backup", "Count", "", sBackupCount, 1020, sSqlDbIni);
                                if ( sBackupCount.ToString() != "" )
                                {
                                    ncount = Convert.ToInt32(sBackupCount.ToString());
                                    ncount++;
                                }
                                else
                                {
                                    ncount = 1;
                                }
                                // These keys under "<server>-><database>" mirror the ones
                                // GetDBdetails writes to Sqlbackup.ini, which lets checkstatus
                                // compare the two files key by key.
                                WritePrivateProfileString(servername + "->" + colDblist, "Recovery Model", colRecoverymodel, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Log Backup Time", LogbkpTime, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Diff Backup Time", DiffbkpTime, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Full Backup Time", FullbkpTime, sSqlDbIni);
                                // BackupType records the schedule type that produced this state
                                // ("DIFF" or "INC" from the differential and incremental paths,
                                // the schedule type from the full path); checkstatus and
                                // checkforrestorediff read it later.
                                WritePrivateProfileString("Backup", "BackupType", schduletype, sSqlDbIni);
                                // Count drives later decisions: checkstatus forces a full backup
                                // at 15 or more, checkincrementalfile expects Count - 1 .log
                                // entries in the .linc, and Restoredatabase replays logs 1 to
                                // Count - 1.
                                WritePrivateProfileString("Backup", "Count", ncount.ToString(), sSqlDbIni);
                                bsuccess = true;
                                // Only the first matching row is written; any further rows are not
                                // read.
                                break;
                            }
                            //if the database details is not stored in the get databse details for backup report
                            if ( !bdb )
                            {
                                // Reached when the server returned no row for database. colDblist
                                // then holds the last row's name, so it is reset to the requested
                                // database before the path is built. The file is still written
                                // with an empty recovery model and empty times and a Count of 1,
                                // so checkstatus sees a full backup time shorter than 3 characters
                                // and forces a full backup next time.
                                if ( colDblist != database )
                                {
                                    colDblist = database;
                                }
                                string strtservername = "";
                                if ( servername.Contains("\\") )
                                {
                                    strtservername = servername.Replace("\\", " ");
                                }
                                else
                                {
                                    strtservername = servername;
                                }
                                string sSqlDbIni = backuppath + "\\" + strtservername + "\\" + colDblist + "\\Sqldb.ini";
                                WritePrivateProfileString(servername + "->" + colDblist, "Recovery Model", colRecoverymodel, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Log Backup Time", LogbkpTime, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Diff Backup Time", DiffbkpTime, sSqlDbIni);
                                WritePrivateProfileString(servername + "->" + colDblist, "Full Backup Time", FullbkpTime, sSqlDbIni);
                                WritePrivateProfileString("Backup", "BackupType", schduletype, sSqlDbIni);
                                // The Count here is fixed at 1, regardless of any value already in
                                // the file.
                                WritePrivateProfileString("Backup", "Count", "1", sSqlDbIni);
                                bsuccess = true;
                            }
                        }
                    }
                    connection.Close();
                }

            }
            catch ( Exception e1 )
            {
                bsuccess = false;
                writetrace("Error in WriteDBdetails " + e1.ToString(), sApploc);
            }
            return bsuccess;
        }

        public void backupdatabase(string servername, string username, string password, string database)
        {


        }
        /// <summary>
        /// To check if any cancel task file is present
        /// </summary>
        /// <returns></returns>
        public bool Checkforcancel()
        {

            string strgetval = "";
            try
            {
                // During a restore the cancel file is not read at all.
                if ( nrestore )
                {
                    return false;
                }
                // Only the first line of sch_term.txt in the app folder is read. A missing file,
                // an empty file or any first line other than "3" means no cancel.
                if ( File.Exists(sApploc + "\\sch_term.txt") )
                {
                    using ( StreamReader reader = new StreamReader(sApploc + "\\sch_term.txt") )
                    {
                        strgetval = reader.ReadLine();
                        reader.Close();
                    }
                }
                // A null first line from an empty file also compares unequal and gives false.
                if ( strgetval == "3" )
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch ( Exception )
            {

            }
            return false;
        }
        /// <summary>
        /// To check the database diration status
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="databasename"></param>
        /// <param name="backuppath"></param>
        /// <param name="recoverymodel"></param>
        /// <param name="fullbkptime"></param>
        /// <param name="diffbkptime"></param>
        /// <param name="logbkptime"></param>
        /// <param name="backuptype"></param>
        public void getdbstatus(string servername, string databasename, string backuppath, ref string recoverymodel, ref string fullbkptime,ref string diffbkptime, ref string logbkptime, ref string backuptype)
        {
            try
            {
                // Builds the same per-database Sqldb.ini path that WriteDBdetails writes,
                // replacing a backslash in an instance name with a space in the folder part only.
                string strDbinipath = "";
                if ( servername.Contains("\\") )
                {
                    string strtservername = servername.Replace("\\", " ");                 
                    strDbinipath = backuppath + "\\" + strtservername + "\\" + databasename + "\\Sqldb.ini";
                }
                else
                {
                    strDbinipath = backuppath + "\\" + servername + "\\" + databasename + "\\Sqldb.ini";
                }
                StringBuilder fullbkptimebuilder = new StringBuilder(1020);
                StringBuilder diffbkptimebuilder = new StringBuilder(1020);
                StringBuilder logbkptimebuilder = new StringBuilder(1020);
                StringBuilder recoverymodelbuilder = new StringBuilder(1020);
                StringBuilder backuptypebuilder = new StringBuilder(1020);

                // Each value falls back to "" when the reader finds nothing. BackupType comes from
                // the [Backup] section, the other four from the "<server>-><database>" section.
                GetPrivateProfileString(servername + "->" + databasename, "Recovery Model", "", recoverymodelbuilder, 1020, strDbinipath);
                GetPrivateProfileString(servername + "->" + databasename, "Full Backup Time", "", fullbkptimebuilder, 1020, strDbinipath);
                GetPrivateProfileString(servername + "->" + databasename, "Diff Backup Time", "", diffbkptimebuilder, 1020, strDbinipath);
                GetPrivateProfileString(servername + "->" + databasename, "Log Backup Time", "", logbkptimebuilder, 1020, strDbinipath);
                GetPrivateProfileString("Backup", "BackupType", "", backuptypebuilder, 1020, strDbinipath);

                // The ref outputs are assigned only after all five reads have finished; if a read
                // throws, the caller's values stay as they were.
                recoverymodel = recoverymodelbuilder.ToString();
                fullbkptime = fullbkptimebuilder.ToString();
                diffbkptime = diffbkptimebuilder.ToString();
                logbkptime = logbkptimebuilder.ToString();
                backuptype = backuptypebuilder.ToString();
            }
            catch ( Exception e1 )
            {
                writetrace("Error in getdbstaus " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// To check if the db is a system db
        /// </summary>
        /// <param name="database"></param>
        /// <returns></returns>
        public bool checksystemdb(string database)
        {
            // master, model and msdb match in any letter case; tempdb matches only as written, in
            // lower case. checkstatus uses this to give these databases a full backup on every
            // run.
            if (database.ToLower() == "master" || database.ToLower() == "model" || database.ToLower() == "msdb" || database.ToString() == "tempdb")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// To check if incremental log file  are created sucessfully
        /// </summary>
        /// <param name="count"></param>
        /// <param name="zipfilepath"></param>
        /// <returns></returns>
        public bool checkincrementalfile(int count, string zipfilepath)
        {
            // Counts the .log entries in the archive by lower-cased name and compares the total
            // with count - 1, the number of logs a Count of count implies. Example: count 4
            // expects exactly 3 logs; 2 or 4 logs give false.
            int ncount = 0;
            writetrace("unzipping the folder for chcking incremental file count" + count.ToString(), sApploc);
            try
            {
                // A missing archive gets one 100 ms wait. If it is still missing, ZipFile.Read
                // throws and the outer catch returns false.
                if ( !File.Exists(zipfilepath) )
                {
                    Thread.Sleep(100);
                }
                using ( ZipFile zip1 = ZipFile.Read(zipfilepath) )
                {
                    writetrace("unzipping the folder for chcking incremental file " + zipfilepath, sApploc);
                    
                    foreach ( ZipEntry e in zip1 )
                    {
                        try
                        {
                           
                            // Only the name suffix is checked, so any entry ending in .log counts,
                            // whatever its index.
                            if ( e.FileName.ToString().ToLower().EndsWith(".log") )
                            {
                                writetrace("unzipping the folder for chcking incremental file filename " + e.FileName, sApploc);
                                ncount++;
                            }
                        }
                        catch ( Exception e1 )
                        {
                            writetrace("error in checkincrementalfile in reading" + e1.ToString(), sApploc);
                        }
                    }
                }
                // Example: after a full backup and two incrementals Count is 3, so two logs
                // ([db]_1.log and [db]_2.log) must be in the archive.
                int nreqfilecount = count - 1;
                if ( ncount == nreqfilecount )
                {
                    writetrace("checkincrementalfile in reading returned true ", sApploc);
                    return true;
                }
                else
                {
                    writetrace("checkincrementalfile in reading returned false ", sApploc);
                    return false;
                }
            }
            catch ( Exception e1 )
            {
                writetrace("error in checkincrementalfile" + e1.ToString(), sApploc);
            }
            return false;
        }
        /// <summary>
        /// To check system status before taking backup 
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="databasename"></param>
        /// <param name="backuppath"></param>
        /// <param name="bkptype"></param>
        /// <param name="recoverymodel"></param>
        /// <returns></returns>
        public string  checkstatus(string servername, string databasename, string backuppath, string bkptype, ref string  recoverymodel)
        {
            try
            {
                // Values from Sqlbackup.ini, the server history just refreshed by GetDBdetails, go
                // into these builders; values from the per-database Sqldb.ini, saved after the
                // last successful backup, go into the tmp strings below.
                StringBuilder recoverymodelbuilder = new StringBuilder(1020);
                StringBuilder fullbkptimebuilder = new StringBuilder(1020);
                StringBuilder diffbkptimebuilder = new StringBuilder(1020);
                StringBuilder logbkptimebuilder = new StringBuilder(1020);
                StringBuilder countbuilder = new StringBuilder(1020);
                StringBuilder lastBkpstatus = new StringBuilder(1020); 
                StringBuilder bkpstatusbuilder = new StringBuilder(1020);

                string tmprecoverymodel = "";
                string tmpfullbkptime = "";
                string tmpdiffbkptime  = "";
                string tmplogbkptime = "";
                string tmpbkpstatus = "";
                string oldbkptype = "";
                // strsvname is the folder form of the server name; INI section names keep the
                // original form.
                string strsvname = servername;
                if (servername.Contains("\\"))
                {
                    strsvname = servername.Replace("\\", " ");
                }
                // The checks below run in a fixed order, and each one that fails returns
                // "FULLBACKUP"; only a run that passes all of them returns "INCREMENTALDIFF".
                // System databases get a full backup before any file is read.
                if ( checksystemdb(databasename) )
                {
                    return "FULLBACKUP";
                }
               
                // A LastBkp of failure, written by the Do*Backup methods after a failed run,
                // forces one full backup. The marker is cleared first, so the run after that is
                // judged normally.
                GetPrivateProfileString(servername + "->" + databasename, "LastBkp", "", lastBkpstatus, 1020, backuppath + "\\Sqlbackup.ini");
                if ( lastBkpstatus.ToString().ToLower() == "failure" )
                {                   
                    WritePrivateProfileString(servername + "->" + databasename, "LastBkp", "", backuppath + "\\Sqlbackup.ini");
                    writetrace("Resetting LastBkp to empty for " + databasename, sApploc);         
                    return "FULLBACKUP";
                }

                // A chain can only continue when every piece of the previous backup set exists:
                // the root Sqlbackup.ini, the per-database Sqldb.ini, the full dump [database].dmp
                // and the .linc archive. Missing any one of them forces a full backup.
                if ( !File.Exists(backuppath + "\\Sqlbackup.ini") )
                {
                    return "FULLBACKUP";
                }
                string strdbini = backuppath + "\\" + strsvname + "\\" + databasename + "\\Sqldb.ini";
                if ( !File.Exists(strdbini) )
                {
                    writetrace("Sqldb.ini doest not exists " + strdbini, sApploc);
                    return "FULLBACKUP";
                }
                string dmpfilefile = backuppath + "\\" + strsvname + "\\" + databasename + "\\[" + databasename + "].dmp";
                if ( !File.Exists(dmpfilefile) )
                {
                    writetrace("dmpfilefile doest not exists " + dmpfilefile, sApploc);
                    return "FULLBACKUP";
                }
                string lincpath = backuppath + "\\" + strsvname + "\\" + databasename + "\\" + databasename + ".linc";
                if ( !File.Exists(lincpath) )
                {
                    writetrace("lincpath path doest not exists  " + lincpath, sApploc);
                    return "FULLBACKUP";
                }
                // oldbkptype holds the backup Count from Sqldb.ini, not a type name.
                GetPrivateProfileString("Backup", "Count", "", countbuilder, 1020,backuppath+"\\" + strsvname + "\\" + databasename + "\\Sqldb.ini");
                oldbkptype = countbuilder.ToString();

                // A BackupStatus of failure in the per-database file also forces a full backup.
                GetPrivateProfileString(servername + "->" + databasename, "BackupStatus", "", bkpstatusbuilder, 1020, backuppath + "\\" + strsvname + "\\" + databasename + "\\Sqldb.ini");
                if ( bkpstatusbuilder.ToString().ToLower() == "failure" )
                {
                    writetrace("Last backup failure from sqldb.ini,returning  FULLBACKUP ", sApploc);
                    return "FULLBACKUP";
                }

                // A Count of 15 or more ends the chain: this test catches the exact string "15",
                // the one below any numeric value from 15 up. After a full backup (Count 1) that
                // allows at most 14 incremental or differential runs.
                if ( oldbkptype == "15" )
                {                   
                    return "FULLBACKUP";
                }

                int count = 0;
                if ( oldbkptype.Length > 0 )
                {
                    try
                    {
                        // A non-numeric Count is ignored and count stays 0, which also skips the
                        // incremental file check further down.
                        count = Convert.ToInt32(oldbkptype);
                        if ( count >= 15 )
                        {
                            return "FULLBACKUP";
                        }
                    }
                    catch ( Exception )
                    {
                    }
                }
                // recoverymodel is set here from the server-side Sqlbackup.ini value, so the early
                // returns above leave the caller's variable unchanged.
                GetPrivateProfileString(servername + "->" + databasename, "Recovery Model", "", recoverymodelbuilder, 1020, backuppath + "\\Sqlbackup.ini");
                recoverymodel = recoverymodelbuilder.ToString();
                GetPrivateProfileString(servername + "->" + databasename, "Full Backup Time", "", fullbkptimebuilder, 1020, backuppath + "\\Sqlbackup.ini");
                GetPrivateProfileString(servername + "->" + databasename, "Diff Backup Time", "", diffbkptimebuilder, 1020, backuppath + "\\Sqlbackup.ini");
                GetPrivateProfileString(servername + "->" + databasename, "Log Backup Time", "", logbkptimebuilder, 1020, backuppath + "\\Sqlbackup.ini");

                // Reads the same four keys plus BackupType from Sqldb.ini into the tmp variables
                // for the comparison below.
                getdbstatus(servername, databasename, backuppath, ref tmprecoverymodel, ref tmpfullbkptime, ref tmpdiffbkptime, ref tmplogbkptime, ref tmpbkpstatus);



                writetrace("Recovery model for database  " + recoverymodelbuilder.ToString(), sApploc);  
                // A full backup time shorter than 3 characters, in practice an empty one, on
                // either side means no known full backup, so the chain cannot continue.
                if ( fullbkptimebuilder.ToString().Length < 3 )
                {                   
                    return "FULLBACKUP";
                }
                if ( tmpfullbkptime.ToString().Length < 3 )
                {                   
                    return "FULLBACKUP";
                }
                writetrace("serfullbkptime  " + fullbkptimebuilder.ToString(), sApploc);
                writetrace("tmpfullbkptime  " + tmpfullbkptime.ToString(), sApploc);
                writetrace("serdiffbkptime  " + diffbkptimebuilder.ToString(), sApploc);
                writetrace("tmpdiffbkptime  " + tmpdiffbkptime.ToString(), sApploc);
                writetrace("serlogbkptime  " + logbkptimebuilder.ToString(), sApploc);
                writetrace("tmplogbkptime  " + tmplogbkptime.ToString(), sApploc);
                // All four values must match as strings. A backup taken outside this tool, or a
                // change of recovery model, alters the msdb history after Sqldb.ini was saved, so
                // any difference forces a full backup.
                if ( ( recoverymodelbuilder.ToString() == tmprecoverymodel )
                    && ( fullbkptimebuilder.ToString() == tmpfullbkptime )
                    && ( diffbkptimebuilder.ToString() == tmpdiffbkptime )
                    && ( logbkptimebuilder.ToString() == tmplogbkptime ) )
                {
                    // The previous backup type stored in Sqldb.ini must equal the requested
                    // schedule type, compared without case; switching between inc and diff forces
                    // a full backup.
                    if ( tmpbkpstatus.ToLower() == bkptype.ToLower() )
                    {
                        writetrace("Selected inc/diff backup for database " + databasename, sApploc);
                        // For incremental runs after at least one log (count 2 or more), the .linc
                        // must hold exactly count - 1 .log entries. Example: Count 3 with
                        // [db]_1.log and [db]_2.log in the archive passes; with only one log the
                        // method returns a full backup.
                        if ( bkptype.ToLower() == "inc" && count >= 2 && !checkincrementalfile(count, lincpath) )
                        {
                            writetrace("checkincrementalfile " + databasename + " returned false, so selecting the FULLBACKUP",sApploc);
                            return "FULLBACKUP";
                        }

                        // The SIMPLE recovery model has no log backups, so an inc request falls
                        // back to a full backup while a diff request goes ahead.
                        if ( recoverymodelbuilder.ToString().ToLower() == "simple" )
                        {

                            if ( bkptype.ToLower() == "inc" )
                            {
                                writetrace("Recovery modele for the database " + databasename + " is simple, incremental backup is not supported, performing the full backup", sApploc);
                                return "FULLBACKUP";
                            }
                                writetrace("Recovery modele for the database " + databasename + " is simple, Differential backup is supported, performing the differential backup", sApploc);
                                return "INCREMENTALDIFF";
                        }
                        else
                        {
                            return "INCREMENTALDIFF";
                        }

                    }
                    else
                    {
                        writetrace("Previous backuptype  for database " + databasename + " " + tmpbkpstatus.ToString().ToLower(), sApploc);
                        writetrace("Present backuptype  for database " + databasename + " " + bkptype.ToString().ToLower(), sApploc);
                        writetrace("Selected Full backup for database " + databasename, sApploc);
                        return "FULLBACKUP";
                    }
                }
                else
                {
                    // Only the recovery-model difference gets extra trace lines; any time
                    // difference gives the same full backup without them.
                    if ( recoverymodelbuilder.ToString() != tmprecoverymodel )
                    {
                        writetrace("Recovery model is different selecting the Fullbackup" + databasename, sApploc);
                        writetrace("Recovery model serrecoverymodel::" + recoverymodelbuilder, sApploc);
                        writetrace("Recovery model tmpservermodel::" + tmprecoverymodel, sApploc);
                    }
                    writetrace("Selected Full backup for database " + databasename, sApploc);
                    return "FULLBACKUP";
                }


            }
            catch ( Exception e1 )
            {
                // Any exception, such as a failing INI read, ends in a full backup.
                writetrace("Error in checkstatus", sApploc);
            }
            return "FULLBACKUP";
        }

        /// <summary>
        /// To Execute the commandline sql exchange
        /// </summary>
        /// <param name="executablepath"></param>
        /// <param name="cmdlineargs"></param>
        public void ExecuteShellforSQLExchange(string executablepath, string cmdlineargs)
        {
            try
            {
                // Surrounding quotes are trimmed before FixPath, so callers may pass the
                // executable path quoted or unquoted. The process gets no shell and no window, and
                // its standard output is redirected.
                ProcessStartInfo procstart = new ProcessStartInfo(IDComponent.Utility.Util.FixPath(executablepath.Trim('"')), cmdlineargs);
                procstart.UseShellExecute = false;
                procstart.ErrorDialog = false;
                procstart.CreateNoWindow = true;
                procstart.RedirectStandardOutput = true;
                Process proc = Process.Start(procstart);
                writetrace("command line from shell execute ::" + cmdlineargs, sApploc);
                // Polls once a second until the child exits. Each poll checks the cancel file; on
                // a cancel request nchkcancel is set and the child is killed, after which the loop
                // ends once the process reports that it has exited.
                do
                {
                    Thread.Sleep(1000);
                    if ( Checkforcancel() )
                    {
                        try
                        {
                            writetrace("Cancelled by user true", sApploc);
                            nchkcancel = true;
                            // A Kill that fails, for example because the process has just exited,
                            // is swallowed.
                            proc.Kill();
                        }
                        catch ( Exception ) { }
                    }

                }
                while ( !proc.HasExited );

            }
            catch ( Exception )
            {
                // Start failures are traced, and the method returns as if the run had finished;
                // callers detect failure from missing output files.
                writetrace("Error in ExecuteShellforSQLExchange", sApploc);
            }
        }
        /// <summary>
        /// Same launch settings as ExecuteShellforSQLExchange, but without cancel polling: it only
        /// waits, checking once a second, until the child exits.
        /// </summary>
        public void ExecuteShellforSQLExchangerestore(string executablepath, string cmdlineargs)
        {
            try
            {
                ProcessStartInfo procstart = new ProcessStartInfo(IDComponent.Utility.Util.FixPath(executablepath.Trim('"')), cmdlineargs);
                procstart.UseShellExecute = false;
                procstart.ErrorDialog = false;
                procstart.CreateNoWindow = true;
                procstart.RedirectStandardOutput = true;
                Process proc = Process.Start(procstart);
                writetrace("command line from shell execute ::" + cmdlineargs, sApploc);
                do
                {
                    Thread.Sleep(1000);


                }
                while ( !proc.HasExited );

            }
            catch ( Exception )
            {
                writetrace("Error in ExecuteShellforSQLExchangerestore", sApploc);
            }
        }

        /// <summary>
        /// to  create backupset folder for the database
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="file_dblist"></param>
        /// <param name="backuppath"></param>
        public void SQLBackup(string servername, string username, string password, string file_dblist, string backuppath)
        {
            try
            {
                // Reads file_dblist line by line into a local list; a missing file returns at
                // once.
                List<string> dblist = new List<string>();
                if ( File.Exists(file_dblist) )
                {
                    string tmp_name = "";
                    StreamReader tmp_reader = new StreamReader(file_dblist);
                    if ( tmp_reader != null )
                    {
                        while ( ( tmp_name = tmp_reader.ReadLine() ) != null )
                        {
                            dblist.Add(tmp_name);
                        }
                        tmp_reader.Close();
                    }
                }
                else
                {
                    return;
                }
            }
            catch ( Exception )
            {
                writetrace("Error in SQLBackup", sApploc);
            }
        }
        /// <summary>
        /// To unzip  in the zipfile 
        /// </summary>
        /// <param name="source_directory"></param>
        /// <param name="restorefolder"></param>
        /// <param name="filename"></param>
        /// <param name="filelist"></param>
        public void unzipfileini(string source_directory, string restorefolder, string filename, ref string filelist)
        {
            try
            {
                writetrace("unzipfileini source_directory" + source_directory, sApploc);
                writetrace("unzipfileini restorefolder" + restorefolder, sApploc);
                writetrace("unzipfileini filename" + filename, sApploc);
                // Extracts every entry whose name equals filename without regard to case,
                // overwriting existing files, and appends "#" plus the entry name to filelist for
                // Deleteunzipfiles. Example: an empty filelist becomes "#Sqldb.ini".
                using ( ZipFile zip = ZipFile.Read(source_directory) )
                {

                    foreach ( ZipEntry e in zip )
                    {
                        writetrace("unzipfileini e.FileName" + e.FileName, sApploc);
                        if ( e.FileName.ToLower() == filename.ToLower() )
                        {
                            try
                            {
                                // An extraction error for one entry is swallowed, and that name is
                                // then not added to filelist.
                                e.Extract(restorefolder, ExtractExistingFileAction.OverwriteSilently);
                                filelist = filelist + "#" + e.FileName;
                            }
                            catch ( Exception ) { }
                        }
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in unzipfileini", sApploc);
            }
        }
        /// <summary>
        /// To unzip  in the zipfile 
        /// </summary>
        /// <param name="source_directory"></param>
        /// <param name="restorefolder"></param>
        /// <param name="filelist"></param>
        public void unzipfile(string source_directory, string restorefolder, ref string filelist)
        {
            try
            {
                // Extracts all entries of the archive into restorefolder, skipping any whose name
                // resolves outside that folder, and records each extracted name in filelist so
                // Deleteunzipfiles can remove the files after the restore.
                using ( ZipFile zip = ZipFile.Read(source_directory) )
                {
                    writetrace("unzipping the folder " + source_directory, sApploc);
                    foreach ( ZipEntry e in zip )
                    {
                        try
                        {
                            // Each entry is checked before extraction; a rejected entry is only
                            // traced and the loop moves on.
                            if ( !IsEntryInsideFolder(restorefolder, e.FileName) )
                            {
                                writetrace("skipping the file outside the restore folder " + e.FileName, sApploc);
                                continue;
                            }
                            writetrace("unzipping the file " + e.FileName, sApploc);
                            e.Extract(restorefolder, ExtractExistingFileAction.OverwriteSilently);
                            // The name is appended only after a successful extract. The leading
                            // '#' gives an empty first item, which Deleteunzipfiles skips.
                            filelist = filelist + "#" + e.FileName;
                        }
                        catch ( Exception ) { }
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in unzipfile", sApploc);
            }
        }
        /// <summary>
        /// Resolves the entry name against the folder and accepts it only if the full result starts
        /// with the folder's full path plus a separator, ignoring case. Example: folder C:\r with
        /// entry ..\x.txt resolves to C:\x.txt and is rejected; the added separator also stops
        /// C:\r2\a from passing as inside C:\r.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            // An empty or null folder is taken as the current directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if ( !basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) )
            {
                basePath = basePath + Path.DirectorySeparatorChar;
            }
            string target = Path.GetFullPath(Path.Combine(basePath, entryName));
            return target.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }
        /// <summary>
        /// To unzip but specific to certain extensions
        /// </summary>
        /// <param name="source_directory"></param>
        /// <param name="restorefolder"></param>
        /// <param name="zipfilename"></param>
        public void unzipfile_specific(string source_directory, string restorefolder, string zipfilename)
        {
            try
            {
                using ( ZipFile zip = ZipFile.Read(source_directory) )
                {
                    writetrace("unzipping the folder " + source_directory, sApploc);
                    foreach ( ZipEntry e in zip )
                    {
                        try
                        {
                            // Exact, case-sensitive match on zipfilename + ".log", such as
                            // "[db]_2.log". The first match is extracted over any existing file
                            // and the loop stops.
                            if ( e.FileName == zipfilename + ".log" )
                            {
                                writetrace("unzipping the file " + e.FileName, sApploc);
                                e.Extract(restorefolder, ExtractExistingFileAction.OverwriteSilently);
                                break;
                            }
                        }
                        catch ( Exception e1 )
                        {
                            writetrace("error in unzipping unzipfile_specific" + e1.ToString(), sApploc);
                        }
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in unzipfile_specific", sApploc);
            }
        }

        public void restoretoorginallocation1(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, bool bDiffloc)
        {

        }
        /// <summary>
        /// To DIfferential restore to a different location
        /// </summary>
        /// <param name="sServerName"></param>
        /// <param name="sUsername"></param>
        /// <param name="sPassword"></param>
        /// <param name="sDatabase"></param>
        /// <param name="sDestPath"></param>
        /// <param name="mdfpath"></param>
        /// <param name="ldfpath"></param>
        /// <param name="fileneumber"></param>
        /// <param name="newdbname"></param>
        /// <param name="recovery_option"></param>
        /// <param name="bDiffloc"></param>
        public void restorediffdmpdiff(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string fileneumber, string newdbname, string recovery_option, bool bDiffloc)
        {

            try
            {
                // Work folder and fixed file names handed to id_sqlbackup.exe. Restoredatabase
                // checks SQLErrorAttachFile.txt in this folder after each step to decide whether
                // to go on.
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutputLog.txt";
                string attachfilename = "SQLAttachStatus.txt";
                string Errorfileaname = "SQLErrorAttachFile.txt";
                string TracFileName = "SQLAttachTraceFile.txt";
                // id_sqlbackup.exe is expected in the same folder as this assembly.
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                writetrace("Restore database with  differential to different location::", sApploc);
                // recovery_option must be exactly "No Recovery" for this branch; any other value,
                // including other letter case, takes the Recovery branch.
                if ( recovery_option == "No Recovery" )
                {
                    //No recovery Option
                    string RestoreOption = "12";
                    // outputstr is only traced. It lists the same fields as the command file as
                    // one quoted line, with asterisks in the password slot; the process itself
                    // receives only the command file path.
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"*******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\\\" \"" + ldfpath + "\\\" \"\" \"No Recovery\"";

                    // An earlier command file is removed before writing. A failed delete is
                    // swallowed, and the StreamWriter below, which truncates an existing file,
                    // still replaces its content.
                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restore restorediffdmpdiff", sApploc);
                    // The command file is positional, one value per line: option code, server,
                    // bracketed database, user, password, backup folder, work folder, output,
                    // error, attach-status and trace file names, new database name, data folder,
                    // log folder, file number, recovery mode, debug flag and a closing blank line.
                    // Reordering or dropping a line shifts every later field.
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    // newdbname arrives already bracketed from Restoredatabase, for example
                    // "[copy]".
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(mdfpath);
                    writer.WriteLine(ldfpath);
                    // In the No Recovery branch the file-number line is blank, whatever
                    // fileneumber holds.
                    writer.WriteLine("");
                    writer.WriteLine("No Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    // The path is quoted so that spaces in the app folder stay within one
                    // argument.
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Entered restore diff dmp" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    // Blocks until the child exits, with no cancel polling.
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }
                else
                {
                    //Recovery Option
                    string RestoreOption = "12";
                    // Recovery branch: same layout, but the file-number line carries fileneumber.
                    // Restoredatabase passes "1" here, the same suffix DoDIffBackup gives its dump
                    // file.
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"*******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\\\" \"" + ldfpath + "\\\" \"" + fileneumber + "\" \"Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmps", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(mdfpath);
                    writer.WriteLine(ldfpath);
                    // This is the only field that differs between the two branches apart from the
                    // recovery-mode line.
                    writer.WriteLine(fileneumber);
                    writer.WriteLine("Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }

            }
            catch ( Exception )
            {
                writetrace("Error in restorediffdmpdiff", sApploc);
            }
        }
        /// <summary>
        /// Same command-file flow as restorediffdmpdiff with its own option code. The data and log
        /// folders in the traced line get no extra trailing backslash, and Restoredatabase passes
        /// newdb here without brackets.
        /// </summary>
        public void restorediffdmpsame(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string fileneumber, string newdbname, string recovery_option, bool bDiffloc)
        {
            try
            {
                writetrace("Restore database with  differential to original location::", sApploc);
                string tmpapp = sApploc+"\\IBCOMMON";
                string outputfilename = "SQLOutputLog.txt";
                string attachfilename = "SQLAttachStatus.txt";
                string Errorfileaname = "SQLErrorAttachFile.txt";
                string TracFileName = "SQLAttachTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                // Exactly "No Recovery" selects the layout with a blank file-number line; anything
                // else writes fileneumber and "Recovery".
                if ( recovery_option == "No Recovery" )
                {
                    string RestoreOption = "9";
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"\" \"No Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmpsmae", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    // Restoredatabase has already given mdfpath and ldfpath a trailing backslash
                    // when they were at least 2 characters long; empty paths stay empty lines.
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    writer.WriteLine("");
                    writer.WriteLine("No Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }
                else
                {
                    // Recovery branch of the same-location restore; Restoredatabase calls it only
                    // after [db]_1.dmp was extracted and no error file exists.
                    string RestoreOption = "9";
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"*********\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"" + fileneumber + "\" \"Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }

                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    // The file-number line is filled only in this branch.
                    writer.WriteLine(fileneumber);
                    writer.WriteLine("Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }

            }
            catch ( Exception )
            {
                writetrace("Error in restorediffdmpsame", sApploc);
            }
        }
        public void restorediffdmp1(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string fileneumber, string recovery_option, bool bDiffloc)
        {
        }
        /// <summary>
        /// Replays one log backup through the command file. Restoredatabase calls it once per
        /// extracted [db]_i.log, with filenumber set to i and "No Recovery".
        /// </summary>
        public void restorelogdmpsame(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string filenumber,string newdbname, string recovery_option, bool bDiffloc)
        {
            try
            {
                writetrace("Restore database with  differential to original location::", sApploc);
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutputLog.txt";
                string attachfilename = "SQLAttachStatus.txt";
                string Errorfileaname = "SQLErrorAttachFile.txt";
                string TracFileName = "SQLAttachTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                // Both branches write filenumber on the file-number line; they differ only in the
                // recovery-mode line of the command file.
                if ( recovery_option == "No Recovery" )
                {
                    string RestoreOption = "15";
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"\" \"No Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmpsmae", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    // filenumber is the log index from Restoredatabase's loop, such as "2" for
                    // [db]_2.log.
                    writer.WriteLine(filenumber);
                    writer.WriteLine("No Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }
                else
                {
                    //Recovery state restoring
                    string RestoreOption = "15";
                    // Reached for any recovery_option other than exactly "No Recovery".
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"\" \"No Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmpsmae", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    writer.WriteLine(filenumber);
                    // Only this line, "Recovery", sets this branch apart from the one above in the
                    // command file.
                    writer.WriteLine("Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }

            }
            catch ( Exception )
            {
                writetrace("Error in restorelogdmpsame", sApploc);
            }
        }
        /// <summary>
        /// Different-location counterpart of restorelogdmpsame with its own option code;
        /// Restoredatabase passes the new database name here already bracketed.
        /// </summary>
        public void restorelogdmpdiff(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string filenumber, string newdbname, string recovery_option, bool bDiffloc)
        {
            try
            {
                writetrace("Restore database with  differential to original location::", sApploc);
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutputLog.txt";
                string attachfilename = "SQLAttachStatus.txt";
                string Errorfileaname = "SQLErrorAttachFile.txt";
                string TracFileName = "SQLAttachTraceFile.txt";
                // The executable path is quoted here; ExecuteShellforSQLExchangerestore trims the
                // quotes again before starting the process, so the quoting has no effect on the
                // launch.
                string exepath =  "\"" + Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe\"";
                if ( recovery_option == "No Recovery" )
                {
                    // Exactly "No Recovery" writes that mode; the file-number line carries
                    // filenumber in both branches.
                    string RestoreOption = "16";
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"\" \"No Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmpsmae", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    writer.WriteLine(filenumber);
                    writer.WriteLine("No Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }
                else
                {
                    // Any other recovery_option writes "Recovery" on the recovery-mode line.
                    string RestoreOption = "16";
                    string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + newdbname + "\" \"" + mdfpath + "\" \"" + ldfpath + "\" \"\" \"Recovery\"";

                    if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        }
                        catch ( Exception e1 ) { }
                    }

                    StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                    if ( writer == null )
                    {
                        return;
                    }
                    writetrace("Entered restorediffdmpsmae", sApploc);
                    writer.WriteLine(RestoreOption);
                    writer.WriteLine(sServerName);
                    writer.WriteLine("[" + sDatabase + "]");
                    writer.WriteLine(sUsername);
                    writer.WriteLine(sPassword);
                    writer.WriteLine(sDestPath);
                    writer.WriteLine(tmpapp);
                    writer.WriteLine(outputfilename);
                    writer.WriteLine(Errorfileaname);
                    writer.WriteLine(attachfilename);
                    writer.WriteLine(TracFileName);
                    writer.WriteLine(@newdbname);
                    writer.WriteLine(@"" + mdfpath + @"");
                    writer.WriteLine(@"" + ldfpath + @"");
                    writer.WriteLine(filenumber);
                    writer.WriteLine("Recovery");
                    writer.WriteLine("No Debug");
                    writer.WriteLine("");
                    writer.Close();
                    string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                    writetrace("Restoredatabase commands  ::" + outputstr, sApploc);
                    writetrace("Restoredatabase commands  ::" + outputpath, sApploc);
                    this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                }

            }
            catch ( Exception )
            {
                writetrace("Error in restorelogdmpdiff", sApploc);
            }
        }
        public void restorelogdmp1(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath,  string fileneumber, string recovery_option, bool bDiffloc)
        {
        }
        public void restorefullbackup1(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string fileneumber, string recovery_option, bool bDiffloc)
        {
        }
        /// <summary>
        /// To checl the  presence the full backup
        /// </summary>
        /// <param name="backuppath"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public bool checkforfullbkprestore(string backuppath, string database)
        {
            // Defaults to true: a missing archive, or one with neither .dmp nor .log entries,
            // counts as a full-only set. DoFullBackup leaves only Sqldb.ini in the .linc, while
            // DoDIffBackup adds [db]_1.dmp and DoINCBackup adds [db]_n.log, so finding any such
            // entry means there is a chain to replay.
            bool bfullbackup = true;
            try
            {
                // backuppath here is the folder that directly contains the database folder, and
                // the archive is <backuppath>\<database>\<database>.linc.
                string backupfilepath = backuppath + "\\" + database + "\\" + database + ".linc";
                writetrace("checking for fullbkprestore extennsion path " + backupfilepath, sApploc);
                // One retry after 1 second for an archive that may still be appearing.
                if (!File.Exists(backupfilepath))
                {
                    writetrace("retrying for lincpath " + backupfilepath, sApploc);
                    Thread.Sleep(1000);
                }
                if (File.Exists(backupfilepath))
                {
                    using (ZipFile zip1 = ZipFile.Read(backupfilepath))
                    {

                        foreach (ZipEntry e in zip1)
                        {
                            writetrace("checking for fullbkprestore" + e.FileName, sApploc);
                            // Names of 4 characters or fewer are skipped, and the last four
                            // characters are compared without case. Example: "[db]_1.dmp" ends in
                            // ".dmp" and sets the result to false.
                            if ( e.FileName.Length > 4 )
                            {
                                string ext = e.FileName.Substring(e.FileName.Length - 4);
                                writetrace("checking for fullbkprestore extennsion" + ext, sApploc);
                                if ( ext.ToLower() == ".dmp" )
                                {
                                    writetrace("Incremental dmp present" + ext, sApploc);
                                    bfullbackup = false;
                                }
                                if ( ext.ToLower() == ".log" )
                                {
                                    writetrace("Incremental dmp present" + ext, sApploc);
                                    bfullbackup = false;
                                }
                            }
                        }
                    }
                }


            }
            catch ( Exception )
            {
                writetrace("Error in checkforfullbkprestore", sApploc);
            }
            return bfullbackup;
        }
        public void restoredmptooriginal(string servername, string username, string password, string database, string destinationpath,string mdfpath, string ldfpath, bool bDiffloc)
        {

        }
        /// <summary>
        /// To delete the un zippedfiles
        /// </summary>
        /// <param name="path"></param>
        public static void ForceDeleteDirectory(string path)
        {
            try
            {
                // Walks the tree with an explicit stack instead of recursion, clearing ReadOnly,
                // Hidden and Archive on every folder and file so that a read-only file does not
                // block deletion, and deletes the files one by one.
                var directory = new DirectoryInfo(path);
                var stack = new Stack<DirectoryInfo>();
                stack.Push(directory);
                while ( stack.Count > 0 )
                {
                    var dir = stack.Pop();
                    dir.Attributes = dir.Attributes & ~( FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive );
                    foreach ( var d in dir.GetDirectories() )
                    {
                        stack.Push(d);
                    }
                    foreach ( var d in dir.GetFiles() )
                    {
                        d.Attributes = d.Attributes & ~( FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.Archive );
                        try
                        {
                            d.Delete();
                        }
                        catch { }
                    }

                }
                try
                {
                    // Removes the emptied tree recursively. Every error here and above is
                    // swallowed; callers check Directory.Exists to learn whether the delete
                    // worked.
                    directory.Delete(true);
                }
                catch { }
            }
            catch { }
        }
        /// <summary>
        /// To delete the firectory folder
        /// </summary>
        /// <param name="Folderpath"></param>
        public static void DeleteBackupsetfolder(string Folderpath)
        {
            try
            {
                // Paths of three characters or fewer, such as a drive root like "C:\", are never
                // deleted.
                if ( Folderpath.Length <= 3 )
                {
                    return;
                }
                if ( !Directory.Exists(Folderpath) )
                {
                    return;
                }
                // Up to 7 attempts, each after a 1-second pause, so a folder that stays locked
                // gets about 7 seconds before the method gives up; the loop ends as soon as the
                // folder is gone.
                int i = 0;
                while ( true )
                {
                    try
                    {
                        if ( i >= 7 )
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                        ForceDeleteDirectory(Folderpath);
                        // Success is judged by the folder being gone, since ForceDeleteDirectory
                        // reports nothing.
                        if ( Directory.Exists(Folderpath) )
                        {
                            i++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    catch
                    {
                        i++;
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Restores a single full dump with no chain. Called by Restoredatabase when
        /// checkforfullbkprestore finds no .dmp or .log entries in the archive.
        /// </summary>
        public void restoredmpdatabase(string sServerName, string sUsername, string sPassword, string sDatabase, string sDestPath, string mdfpath, string ldfpath, string newdbname, bool bDiffloc)
        {

            try
            {

                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutputLog.txt";
                string attachfilename = "SQLAttachStatus.txt";
                string Errorfileaname = "SQLErrorAttachFile.txt";
                string TracFileName = "SQLAttachTraceFile.txt";
                writetrace("Entered restoredmpdatabase", sApploc);
                // If a subfolder named after the database exists under sDestPath, the dump is
                // taken from there; either way the backup folder passed on ends with a backslash.
                if ( Directory.Exists(sDestPath + "\\" + sDatabase) )
                {
                    sDestPath = sDestPath + "\\" + sDatabase + "\\";
                }
                else
                {
                    sDestPath = sDestPath + "\\";

                }
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                writetrace("Entered restoredmpdatabase exepath" + exepath, sApploc);
                writetrace("Entered reading from text file", sApploc);
                    //bDiffloc == true, restore from dmp(backupset) to different location

                    if ( !bDiffloc )
                    {
                        // Original location: the new-name, data folder, log folder and file-number
                        // lines are left blank and the mode is "Recovery". StreamWriter replaces
                        // any earlier command file.
                        StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        if ( writer == null )
                        {
                            return;
                        }
                        writetrace("Entered restoredmpdatabase false", sApploc);
                        string RestoreOption = "2";
                        writer.WriteLine(RestoreOption);
                        writer.WriteLine(sServerName);
                        writer.WriteLine("[" + sDatabase + "]");
                        writer.WriteLine(sUsername);
                        writer.WriteLine(sPassword);
                        writer.WriteLine(sDestPath);
                        writer.WriteLine(tmpapp);
                        writer.WriteLine(outputfilename);
                        writer.WriteLine(Errorfileaname);
                        writer.WriteLine(attachfilename);
                        writer.WriteLine(TracFileName);
                        writer.WriteLine("");
                        writer.WriteLine("");
                        writer.WriteLine("");
                        writer.WriteLine("");
                        writer.WriteLine("Recovery");
                        writer.WriteLine("No Debug");
                        writer.WriteLine("");
                        writer.Close();
                        // The traced outputstr appends another backslash to sDestPath, which
                        // already ends with one; only the command file reaches the process.
                        string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                        string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"********\" \"" + sDestPath + "\\\" \"" + 
                                          tmpapp + "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +"\" \"\" \"\" \"\" \"\" \"Recovery\"";
                        writetrace("Restoring the Single dmp to original location cmd " + outputstr, sApploc);
                        writetrace("Restoring the Single dmp to original location ", sApploc);
                        writetrace("Restoring the Single dmp to original location cmd " + outputpath, sApploc);
                        
                        this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                    }
                    else if ( bDiffloc )
                    {
                        // Different location: the new name is bracketed here, and mdfpath and
                        // ldfpath are passed through as given.
                        StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                        if ( writer == null )
                        {
                            return;
                        }
                        string RestoreOption = "5";
                        writetrace("Entered restoredmpdatabase true", sApploc);
                        writetrace("Entered restoredmpdatabase false", sApploc);
                        writer.WriteLine(RestoreOption);
                        writer.WriteLine(sServerName);
                        writer.WriteLine("[" + sDatabase + "]");
                        writer.WriteLine(sUsername);
                        writer.WriteLine(sPassword);
                        writer.WriteLine(sDestPath);
                        writer.WriteLine(tmpapp);
                        writer.WriteLine(outputfilename);
                        writer.WriteLine(Errorfileaname);
                        writer.WriteLine(attachfilename);
                        writer.WriteLine(TracFileName);
                        writer.WriteLine("[" + newdbname + "]");
                        writer.WriteLine(mdfpath);
                        writer.WriteLine(ldfpath);
                        writer.WriteLine("");
                        writer.WriteLine("Recovery");
                        writer.WriteLine("No Debug");
                        writer.WriteLine("");
                        writer.Close();
                        string outputpath = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                        string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" + 
                                          tmpapp + "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +"\" \"[" + newdbname +
                                          "]\" \"" + mdfpath + "\\\" \"" + ldfpath + "\\\" \"\" \"Recovery\"";
                        writetrace("Restoring the Single dmp to original location cmd " + outputstr, sApploc);
                        writetrace("Restoring the Single dmp to original location cmd " + outputpath, sApploc);
                        this.ExecuteShellforSQLExchangerestore(exepath, outputpath);
                    }

            }
            catch ( Exception )
            {
                writetrace("Error in restoredmpdatabase", sApploc);
            }
        }
        /// <summary>
        /// To remove the un
        /// </summary>
        /// <param name="destinationfolder"></param>
        /// <param name="filelist"></param>
        public void Deleteunzipfiles(string destinationfolder, string filelist)
        {
            try
            {
                // Splits the '#'-joined list built by unzipfile and unzipfileini. Empty items and
                // Sqldb.ini, in any letter case, are left on disk. Example:
                // "#[db]_1.dmp#Sqldb.ini" deletes only [db]_1.dmp from destinationfolder.
                string[] files = filelist.Split(new Char[] { '#' });
                if ( files.Length > 0 )
                {
                    for ( int i = 0; i < files.Length; ++i )
                    {
                        if ( files[i] == "" )
                        {
                            continue;
                        }
                        if ( files[i].ToLower() == "sqldb.ini" )
                        {
                            continue;
                        }
                        if ( File.Exists(destinationfolder + "\\" + files[i]) )
                        {
                            // One immediate retry; a second failure is traced and the loop goes on
                            // with the next file.
                            try
                            {
                                File.Delete(destinationfolder + "\\" + files[i]);
                            }
                            catch ( Exception )
                            {
                                try
                                {
                                    File.Delete(destinationfolder + "\\" + files[i]);
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in delete file" + e1.ToString(), sApploc);
                                }
                            }

                        }
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in Deleteunzipfiles", sApploc);
            }
        }
        /// <summary>
        /// To restore th recovery state of database
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="database"></param>
        /// <param name="destinationpath"></param>
        /// <param name="mdfpath"></param>
        /// <param name="ldfpath"></param>
        /// <param name="bDiffloc"></param>
        public void restorerecovery(string servername, string username, string password, string database, string destinationpath, string mdfpath, string ldfpath, string newdb, bool bDiffloc)
        {
            try
            {
                // Its output, error and status file names differ from those of the other restore
                // methods; Restoredatabase only checks SQLErrorAttachFile.txt between steps.
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutput.txt";
                string Errorfileaname = "SQLErrorLog.txt";
                string attachfilename = "SQLStatusFile.txt";
                string TracFileName = "SQLTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                string RestoreOption = "18";
                string destpath = destinationpath;
                string outputstr = "\"" + RestoreOption + "\" \"" + servername + "\" \"[" + database + "]\" \"" + username + "\" \"password\" \"" + destinationpath + "\\\" \"" + tmpapp +
                                        "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName + "\" \"\" \"\" \"\" \"\" \"Recovery\"";
                //Recovery state restoring


                StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                if ( writer == null )
                {
                    return;
                }
                writetrace("Entered restorerecovery", sApploc);

                // Only option code, server, bracketed database, credentials, backup folder, work
                // folder and file names are filled. Restoredatabase always passes destinationpath
                // as "", and the new-name, folder and file-number lines are blank with mode
                // "Recovery".
                writer.WriteLine(RestoreOption);
                writer.WriteLine(servername);
                writer.WriteLine("[" + database + "]");
                writer.WriteLine(username);
                writer.WriteLine(password);
                writer.WriteLine(destpath);
                writer.WriteLine(tmpapp);
                writer.WriteLine(outputfilename);
                writer.WriteLine(Errorfileaname);
                writer.WriteLine(attachfilename);
                writer.WriteLine(TracFileName);
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("Recovery");
                writer.WriteLine("No Debug");
                writer.WriteLine("");
                writer.Close();
                string cmdline = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                writetrace("Restoring the recovery state ", sApploc);
                writetrace("Restoring the recovery state " + outputstr, sApploc);
                // Runs through the cancel-polling launcher, but Checkforcancel returns false while
                // nrestore is set, so inside Restoredatabase this step cannot be cancelled.
                this.ExecuteShellforSQLExchange(exepath, cmdline);
            }
            catch ( Exception )
            {
                writetrace("Error in restorerecovery", sApploc);
            }

        }
        /// <summary>
        /// To check for diferential bkp restore
        /// </summary>
        /// <param name="backuppath"></param>
        /// <param name="database"></param>
        /// <returns></returns>
        public bool checkforrestorediff(string backuppath, string database)
        {
            // true only when Sqldb.ini's [Backup] BackupType is "diff" without regard to case.
            // "inc", any other value or a failure gives false, which Restoredatabase treats as a
            // log chain.
            bool bdiff = false;
            try
            {
                writetrace("checkforrestorediff " + backuppath, sApploc);
                // backuppath here is the database folder itself, not the backup root.
                if ( File.Exists(backuppath + "\\Sqldb.ini") )
                {
                    StringBuilder builder = new StringBuilder(1020);
                    GetPrivateProfileString("Backup", "BackupType", "", builder, 1020, backuppath + "\\Sqldb.ini");
                    string type;
                    writetrace("checkforrestorediff GetPrivateProfileString" + backuppath, sApploc);
                    type = builder.ToString();
                    if ( type.ToLower() == "diff" )
                    {
                        bdiff = true;
                    }
                    if ( type.ToLower() == "inc" )
                    {
                        bdiff = false;
                    }

                }
                else
                {
                    // Without a loose Sqldb.ini, the copy inside <database>.linc is extracted next
                    // to it first. The extracted file stays there, and Restoredatabase later reads
                    // Count from it.
                    string filelist = "";
                    string zipfilepath = backuppath + "\\" + database + ".linc";
                    unzipfileini(zipfilepath, backuppath + "\\", "Sqldb.ini", ref filelist);
                    writetrace("backuppath" + backuppath + "\\Sqldb.ini", sApploc);
                    if ( File.Exists(backuppath + "\\Sqldb.ini") )
                    {
                        StringBuilder builder = new StringBuilder(1020);
                        GetPrivateProfileString("Backup", "BackupType", "", builder, 1020, backuppath + "\\Sqldb.ini");
                        string type = builder.ToString();
                        if ( type.ToLower() == "diff" )
                        {
                            writetrace("type.ToLower()", sApploc);
                            bdiff = true;
                        }
                        if ( type.ToLower() == "inc" )
                        {
                            bdiff = false;
                        }

                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in checkforrestorediff", sApploc);
            }
            return bdiff;

        }
        /// <summary>
        /// Write error file for unzipping LOG files
        /// </summary>
        /// <param name="path"></param>
        public void write_errorfileforunzip(string path)
        {
            try
            {
                // Appends one line, creating the file if it is missing. Restoredatabase points it
                // at SQLErrorAttachFile.txt, so the file's existence stops the remaining log
                // restores.
                StreamWriter writer = new StreamWriter(path, true);
                if ( writer != null )
                {
                    writer.WriteLine("Unable to find the log file from compression");
                    writer.Close();
                }
            }
            catch ( Exception )
            {
                writetrace("Error in write_errorfileforunzip", sApploc);
            }
        }
        /// <summary>
        /// To Restoredatabase SQL database from the backup set 
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="database"></param>
        /// <param name="destinationpath"></param>
        /// <param name="mdfpath"></param>
        /// <param name="ldfpath"></param>
        /// <param name="newdb"></param>
        /// <param name="bDiffloc"></param>
        public void Restoredatabase(string servername, string username, string password, string database, string destinationpath, string mdfpath, string ldfpath, string newdb, bool bDiffloc)
        {
            try
            {
                // Resets shared state for a restore: the cancel flag, the app path, and nrestore,
                // which turns cancel checks off until SQLDBbackup clears it.
                nchkcancel = false;
                sApploc = getlocalapp();
                nrestore = true;
                // A leftover SQLErrorAttachFile.txt would stop the log loop and change which
                // recovery step runs, so it is deleted first, with one retry.
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                {
                    try
                    {
                        File.Delete(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt");
                    }
                    catch ( Exception )
                    {
                        try
                        {
                            File.Delete(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt");
                        }
                        catch ( Exception ) { }
                    }
                }
                // Data folder paths of at least 2 characters get a trailing backslash, so
                // "D:\data" becomes "D:\data\"; shorter values such as "" pass unchanged.
                if (mdfpath.Length>=2)
                {
                    writetrace("mdfpath " + mdfpath, sApploc);
                    if ( !mdfpath.EndsWith("\\") )
                    {
                        mdfpath = mdfpath + "\\";
                    }
                }
                
                // Same rule for the log folder path.
                if ( ldfpath.Length >= 2 )
                {
                    writetrace("mdfpath " + ldfpath, sApploc);
                    if ( !ldfpath.EndsWith("\\") )
                    {
                        ldfpath = ldfpath + "\\";
                    }
                }
                writetrace("Entered Restoredatabase", sApploc);
                // A set whose .linc holds no differential or log entries goes straight to a single
                // full restore, and the method returns.
                if ( checkforfullbkprestore(destinationpath, database) )
                {
                    writetrace("Restoring  FULLBackup", sApploc);
                    restoredmpdatabase(servername, username, password, database, destinationpath, mdfpath, ldfpath, newdb, bDiffloc);
                    return;
                }
                string extention = ".linc";
                string dirname = "";
                // zipfile is the archive path without its .linc extension; dirname is the database
                // folder with a trailing backslash.
                string zipfile = destinationpath + "\\" + database + "\\" + database;
                dirname = destinationpath + "\\" + database + "\\";
                bool bsqldbdiff = false;
                // Chooses between the differential path (true) and the log-chain path (false) from
                // Sqldb.ini's BackupType; this call also extracts Sqldb.ini from the archive when
                // it is not already on disk.
                bsqldbdiff = checkforrestorediff(destinationpath + "\\" + database, database);
                //To restore the diffrential backup
                if ( bsqldbdiff )
                {
                    string filelist = "";
                    // The whole archive, including [db]_1.dmp and Sqldb.ini, is extracted into the
                    // database folder, and the names are collected for cleanup at the end.
                    unzipfile(zipfile + extention, destinationpath + "\\" + database, ref filelist);
                    // Different location: the full dump is restored with No Recovery, then, if no
                    // error file appeared, file number "1" is restored with Recovery; after an
                    // error, restorerecovery runs on the source name instead.
                    if ( bDiffloc )
                    {
                        // The full dump [db].dmp is kept loose beside the archive by DoFullBackup,
                        // so it is not part of the extraction above.
                        if ( File.Exists(destinationpath + "\\" + database + "\\[" + database + "].dmp") )
                        {
                            string destpath = destinationpath + "\\" + database + "\\";
                            string Srcdbname = database;
                            restorediffdmpdiff(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "", "[" + newdb + "]", "No Recovery", bDiffloc);
                            //restore the dmp file with recovery state
                            if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                            {
                                restorediffdmpdiff(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "1", "[" + newdb + "]", "Recovery", bDiffloc);
                            }
                            else
                            {
                                writetrace("Recovery state restoring", sApploc);
                                restorerecovery(servername, username, password, Srcdbname, "", "", "", "", false);
                            }
                        }
                    }
                    // Original location: the same two steps, but the second one runs only when
                    // [db]_1.dmp was extracted; without that file only the No Recovery step runs.
                    if ( !bDiffloc )
                    {
                        if ( File.Exists(destinationpath + "\\" + database + "\\[" + database + "].dmp") )
                        {
                            string Srcdbname = database;
                            string destpath = destinationpath + "\\" + database + "\\";
                            restorediffdmpsame(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "", newdb, "No Recovery", bDiffloc);
                            if ( File.Exists(destinationpath + "\\" + database + "\\[" + database + "]_1.dmp") )
                            {
                                if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                                {
                                    restorediffdmpsame(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "1", newdb, "Recovery", bDiffloc);
                                }
                                else
                                {
                                    writetrace("Recovery state restoring bDiffloc == false", sApploc);
                                    restorerecovery(servername, username, password, Srcdbname, "", "", "", "", false);
                                }
                            }
                        }
                    }
                    // Extracted files other than Sqldb.ini are deleted after either branch; the
                    // loose full dump is not in filelist and stays.
                    Deleteunzipfiles(destinationpath + "\\" + database, filelist);
                }
                else if ( !bsqldbdiff )
                {
                    // Log chain: the full dump is restored with No Recovery, then logs 1 to Count
                    // - 1 are replayed one at a time, each extracted from the archive just before
                    // use and deleted after.
                    if ( !bDiffloc )
                    {
                        writetrace("Entered Restoring to original location ", sApploc);
                        if ( File.Exists(destinationpath + "\\" + database + "\\[" + database + "].dmp") )
                        {
                            string Srcdbname = database;
                            // Srcdbname and destpath are built per branch because the same values
                            // are reused by every log step below.
                            string destpath = destinationpath + "\\" + database + "\\";
                            //First restore the full backup file
                            restorediffdmpsame(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "", newdb, "No Recovery", bDiffloc);
                            // An error here is only traced; the error-file check further down
                            // keeps the log replay from starting.
                            if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                            {
                                writetrace("failed to restore the database for " + Srcdbname, sApploc);
                            }

                           //restore the log files
                            StringBuilder bkpcount1 = new StringBuilder(255);
                            // Count comes from the Sqldb.ini that checkforrestorediff left in the
                            // database folder.
                            GetPrivateProfileString("Backup", "Count", "", bkpcount1, 255, destinationpath + "\\" + database + "\\Sqldb.ini");
                            string tmpbkpcount1 = bkpcount1.ToString();
                            destpath = destinationpath + "\\" + database + "\\";

                            // An empty or non-numeric Count makes Convert.ToInt32 throw into the
                            // outer catch, which skips the log restores and the recovery step.
                            int nbkpcount1 = Convert.ToInt32(tmpbkpcount1);
                          if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                            {
                                // Example: Count 4 replays [db]_1.log, [db]_2.log and [db]_3.log.
                                // Each pass first checks the error file, so a failed log restore
                                // stops the chain at the next index.
                                for ( int i = 1; i <= nbkpcount1 - 1; i++ )
                                {
                                    if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                                    {
                                        string filename = "[" + database + "]_" + i.ToString();
                                        //For unzipping the log files
                                        unzipfile_specific(zipfile + extention, destinationpath + "\\" + database, filename);
                                        // When the log was not found in the archive, the error
                                        // file is created instead, which ends the loop on the next
                                        // pass.
                                        string logfilepath = dirname + "\\" + "[" + database + "]_" + i.ToString() + ".log";
                                        //Check if log file present
                                        if ( File.Exists(logfilepath) )
                                        {
                                            // filenumber is the loop index i, the same number that
                                            // appears in the extracted log's name.
                                            restorelogdmpsame(servername, username, password, database, destpath, mdfpath, ldfpath, i.ToString(), newdb, "No Recovery", bDiffloc);
                                            try
                                            {
                                                File.Delete(logfilepath);
                                            }
                                            catch ( Exception e1 )
                                            {
                                                writetrace("unable to delete the unzip file" + e1.ToString(), sApploc);
                                            }
                                        }
                                        else
                                        {
                                            //create error file for unzipping toterminate tyhe recovery state
                                            write_errorfileforunzip(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt");
                                        }
                                    }
                                    else
                                    {
                                        writetrace("Failed to restore the log for database [" + database + "]_" + i.ToString() + ".log", sApploc);
                                        break;
                                    }
                                }
                                // Both branches make the same restorerecovery call on the source
                                // database name. It is reached whenever no error file existed
                                // before the loop, even if one was created during it.
                                if ( newdb.Length >= 1 )
                                {
                                    writetrace("Recovery state restoring bDiffloc == false", sApploc);
                                    restorerecovery(servername, username, password, database, "", "", "", "", false);
                                }
                                else
                                {
                                    writetrace("Recovery state restoring bDiffloc == false  else", sApploc);
                                    restorerecovery(servername, username, password, database, "", "", "", "", false);
                                }
                            }
                        }
                    }
                    else if ( File.Exists(destinationpath + "\\" + database + "\\[" + database + "].dmp") )
                    {
                        // Different location with a full dump present: the same log-chain flow,
                        // using restorediffdmpdiff and restorelogdmpdiff and the bracketed new
                        // name. Count is read before the first restore step.
                        StringBuilder bkpcount = new StringBuilder(255);
                        GetPrivateProfileString("Backup", "Count", "", bkpcount, 255, destinationpath + "\\" + database + "\\Sqldb.ini");
                        string tmpbkpcount = bkpcount.ToString();
                        string destpath = destinationpath + "\\" + database + "\\";
                        string Srcdbname = database;
                        writetrace("Entered Restoring to different location ", sApploc);
                        restorediffdmpdiff(servername, username, password, Srcdbname, destpath, mdfpath, ldfpath, "", "[" + newdb + "]", "No Recovery", bDiffloc);
                        if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                        {
                            writetrace("failed to restore the database for " + Srcdbname, sApploc);

                        }
                        // Parsed after the full-dump restore; an empty or non-numeric Count throws
                        // here into the outer catch.
                        int nbkpcount = Convert.ToInt32(tmpbkpcount);
                        //restore the log files
                        if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                        {
                            // Replays logs 1 to Count - 1 in order, stopping at the first index
                            // where the error file exists.
                            for ( int i = 1; i <= nbkpcount - 1; i++ )
                            {
                                if ( !File.Exists(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt") )
                                {
                                    string filename = "[" + database + "]" + "_" + i.ToString();
                                    //For unzipping the log files
                                    unzipfile_specific(zipfile + extention, destinationpath + "\\" + database, filename);
                                    string logfilepath = dirname + "\\" + "[" + database + "]_" + i.ToString() + ".log";
                                    //Check if log file present
                                    if ( File.Exists(logfilepath) )
                                    {
                                        // The log file is deleted right after its restore, so only
                                        // one extracted log is on disk at a time.
                                        restorelogdmpdiff(servername, username, password, database, destpath, mdfpath, ldfpath, i.ToString(), "[" + newdb + "]", "No Recovery", bDiffloc);
                                        try
                                        {
                                            File.Delete(logfilepath);
                                        }
                                        catch ( Exception e1 )
                                        {
                                            writetrace("error in delete of unzipped log" + e1.ToString(), sApploc);
                                        }

                                    }
                                    else
                                    {
                                        //create error file for unzipping toterminate tyhe recovery state
                                        write_errorfileforunzip(sApploc + "\\IBCOMMON\\SQLErrorAttachFile.txt");
                                    }
                                }
                                else
                                {
                                    writetrace("failed to restore the database for the log" + "[" + database + "]" + "_" + i.ToString() + ".log", sApploc);
                                    break;
                                }
                            }
                            // The recovery step targets the new database name when one was given,
                            // otherwise the source name.
                            if ( newdb.Length >= 1 )
                            {
                                writetrace("Recovery state restoring newdb.Length >= 1 else", sApploc);
                                restorerecovery(servername, username, password, newdb, "", "", "", "", false);
                            }
                            else
                            {
                                restorerecovery(servername, username, password, database, "", "", "", "", false);
                            }
                        }
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in Restoredatabase", sApploc);
            }
        }
        public void Restoredbdiffsame(string servername, string username, string password, string database, string destinationpath, string mdfpath, string ldfpath, string newdb, bool bDiffloc)
        {
        }

        public void ExecuteSQLCommand(string commadline, string executepath)
        {
        }
        public void GetSuccessfulldetails(string servername, string database, string username)
        {

        }
        /// <summary>
        /// TO remove the trace of DB when deleted
        /// </summary>
        /// <param name="sServerName"></param>
        /// <param name="sDatabase"></param>
        /// <param name="bkppath"></param>
        public void removedbfromini(string sServerName, string sDatabase, string bkppath)
        {
            try
            {
                StringBuilder listdbsbuilder = new StringBuilder(1020);
                // Reads the BackupDB list under section "<server>-><database>" of Sqlbackup.ini;
                // items are separated by (char)8.
                GetPrivateProfileString(sServerName + "->" + sDatabase, "BackupDB", "", listdbsbuilder, 1020, bkppath + "\\Sqlbackup.ini");
                string listdbs = listdbsbuilder.ToString();
                string remdbs = "";
                char csplit = (char)8;
                bool bdbcheck = false;
                if ( listdbs.Length > 0 )
                {

                    // Rebuilds the list without sDatabase, each kept item prefixed by the
                    // separator, and writes it back only if sDatabase was found. Example, with S
                    // as the separator: "SaSb" minus a becomes "Sb"; if a was the only item the
                    // value becomes "".
                    string[] dbs = listdbs.Split(csplit);
                    if ( dbs.Length != 0 )
                    {
                        for ( int i = 0; i < dbs.Length; ++i )
                        {
                            if ( dbs[i] != "" )
                            {
                                // The comparison is exact and case-sensitive, and every copy of
                                // sDatabase in the list is dropped.
                                if ( dbs[i] == sDatabase )
                                {
                                    bdbcheck = true;
                                }
                                else
                                    remdbs = remdbs + csplit + dbs[i];

                            }
                        }
                    }

                }
                if ( bdbcheck )
                {
                    WritePrivateProfileString(sServerName + "->" + sDatabase, "BackupDB", remdbs, bkppath + "\\Sqlbackup.ini");
                }
            }
            catch ( Exception )
            {
                writetrace("Error in removedbfromini", sApploc);
            }
        }
        /// <summary>
        /// To add the server to the ini file after operation completed
        /// </summary>
        /// <param name="sServerName"></param>
        /// <param name="sDestPath"></param>
        public void addservertoini(string sServerName, string sDestPath)
        {
            try
            {
                StringBuilder credbuilder = new StringBuilder(1020);
                // Instance list under [BackupInstance] in Sqlbackup.ini, in the same
                // (char)8-separated format as BackupDB.
                GetPrivateProfileString("BackupInstance", "Instance", "", credbuilder, 1020, sDestPath + "\\Sqlbackup.ini");
                string credentials = credbuilder.ToString();
                string remcred = "";
                bool bserver = false;
                char csplit = (char)8;
                if ( credentials.Length > 0 )
                {

                    // Copies the other names into remcred and notes whether sServerName is already
                    // listed.
                    string[] serverwithinstance = credentials.Split(csplit);
                    if ( serverwithinstance.Length != 0 )
                    {
                        for ( int i = 0; i < serverwithinstance.Length; ++i )
                        {
                            if ( serverwithinstance[i] != "" )
                            {
                                if ( serverwithinstance[i] == sServerName )
                                {
                                    bserver = true;
                                }
                                else
                                    remcred = remcred + csplit + serverwithinstance[i];

                            }
                        }
                    }

                }
                else
                {
                    // An empty list first gets the bare name, but the block below then rewrites it
                    // as the separator plus the name.
                    WritePrivateProfileString("BackupInstance", "Instance", sServerName, sDestPath + "\\Sqlbackup.ini");
                }
                // A new server is appended with a leading separator and the whole list is
                // rewritten. Example: "SaSb" plus c becomes "SaSbSc"; a server that is already
                // listed leaves the file untouched.
                if ( !bserver )
                {
                    remcred = remcred + csplit + sServerName;
                    if ( remcred.Length > 1 )
                    {
                        WritePrivateProfileString("BackupInstance", "Instance", remcred, sDestPath + "\\Sqlbackup.ini");
                    }
                }
            }
            catch ( Exception )
            {
                writetrace("Error in addservertoini", sApploc);
            }
        }
        /// <summary>
        /// To get the local application directory
        /// </summary>
        /// <returns></returns>
        public string getlocalapp()
        {
            string localapp = "";
            try
            {
                // Defaults to the folder holding this assembly; if IBLocalAppPath.txt exists
                // there, its first line is used as is instead. An empty file gives null, which
                // later string concatenations treat as "".
                string cmpapp = System.IO.Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);
                if ( File.Exists(cmpapp + "\\IBLocalAppPath.txt") )
                {
                    using ( StreamReader reader = new StreamReader(cmpapp + "\\IBLocalAppPath.txt") )
                    {
                        string strtmpapp = reader.ReadLine();
                        reader.Close();
                        localapp = strtmpapp;
                    }
                }
                else
                {
                    localapp = cmpapp;
                }

            }
            catch ( Exception )
            {
                // The trace uses the previous sApploc, since the new value has not been assigned
                // yet.
                writetrace("Error in getlocalapp", sApploc);
            }
            return localapp;
        }

        /// <summary>
        /// Appends "&lt;timestamp&gt; :: &lt;text&gt;" to &lt;filepath&gt;\IBCOMMON\SQLtrace.txt,
        /// opening and closing the file on each call; the timestamp is month/day/year followed by a
        /// 24-hour hour and minutes. Every error, such as a missing IBCOMMON folder, is swallowed,
        /// so tracing never interrupts the caller.
        /// </summary>
        public static void writetrace(string tracecontent, string filepath)
        {
            try
            {
                StreamWriter writer = null;
                writer = new StreamWriter(filepath + "\\IBCOMMON\\SQLtrace.txt", true);
                if ( writer != null )
                {
                    DateTime dt1 = DateTime.Now;
                    string sdt = dt1.ToString("MM/dd/yyyy H:mm");
                    writer.WriteLine(sdt + " :: " + tracecontent);
                    writer.Close();
                }

            }
            catch ( Exception ) { }
        }
        /// <summary>
        /// To full backup the SQL Database
        /// </summary>
        /// <param name="sServerName"></param>
        /// <param name="sDatabase"></param>
        /// <param name="sUsername"></param>
        /// <param name="sPassword"></param>
        /// <param name="sDestPath"></param>
        /// <param name="bkpType"></param>
        /// <param name="bsuccess"></param>
        public void DoFullBackup(string sServerName, string sDatabase, string sUsername, string sPassword, string sDestPath, string bkpType, ref bool bsuccess)
        {
            try
            {
                // Sets sApploc itself, so traces and command paths are valid even when this is
                // called without SQLDBbackup.
                sApploc = getlocalapp();
                writetrace("Entered  DoFullBackup SQL Backup for Database:: " + sDatabase, sApploc);
                writetrace("Entered  DoFullBackup SQL Backup for Database:: " + sDatabase.Length.ToString(), sApploc);
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLBackupLog.txt";
                string Errorfileaname = "SQLErrorBackupFile.txt";
                string attachfilename = "SQLStatusFile.txt";
                string TracFileName = "SQLTraceFile.txt";
                // Success below requires this file to be absent or empty, so a stale copy from an
                // earlier run is deleted before the backup starts.
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt") )
                {
                    try
                    {
                        File.Delete(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt");
                    }
                    catch ( Exception )
                    {
                        writetrace("Error in deleting file SQLErrorBackupFile" + sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt", sApploc);
                    }
                }
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                // Option code for a full backup, written as the first line of the command file.
                string RestoreOption = "1";
                // backuppath keeps the backup root for Sqlbackup.ini and WriteDBdetails, while
                // sDestPath is turned into the per-database folder below.
                string backuppath = sDestPath;
                // Removes the database from the BackupDB list under its "<server>-><database>"
                // section before the run.
                removedbfromini(sServerName, sDatabase, sDestPath);
                string strtservername = "";
                if ( sServerName.Contains("\\") )
                {
                    strtservername = sServerName.Replace("\\", " ");
                }
                else
                {
                    strtservername = sServerName;
                }
                // Per-database folder: <root>\<server with backslash replaced by a
                // space>\<database>\. Example: root D:\bk, server SRV\INST and database Sales give
                // D:\bk\SRV INST\Sales\.
                sDestPath = sDestPath + "\\" + strtservername + "\\" + sDatabase + "\\";
                StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                if ( writer == null )
                {
                    return;
                }
                // Full backup command: no new name, folders or file number, and mode "No
                // Recovery"; the line layout is the one described in restorediffdmpdiff.
                writer.WriteLine(RestoreOption);
                writer.WriteLine(sServerName);
                writer.WriteLine("[" + sDatabase + "]");
                writer.WriteLine(sUsername);
                writer.WriteLine(sPassword);
                writer.WriteLine(sDestPath);
                writer.WriteLine(tmpapp);
                writer.WriteLine(outputfilename);
                writer.WriteLine(Errorfileaname);
                writer.WriteLine(attachfilename);
                writer.WriteLine(TracFileName);
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("No Recovery");
                writer.WriteLine("No Debug");
                writer.WriteLine("");
                writer.Close();
                string cmdline = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]" + "\" \"" + sUsername + "\" \"******\" \"" + sDestPath + "\\\" \"" +
                                    tmpapp + "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName + "\" \"" + "\" \"" + "\" \"" +
                                    "\" \"" + "\" \"" + "No Recovery" + "\"";
                writetrace("SQL commands Full backup:: " + outputstr, sApploc);
                writetrace("Entered  DoFullBackup SQL commands:: " + cmdline, sApploc);
                // The quotes added here are trimmed again by ExecuteShellforSQLExchange before the
                // process starts.
                exepath = "\"" + exepath + "\"";
                // Runs with cancel polling; a cancel sets nchkcancel, and the run is then reported
                // as failed below.
                this.ExecuteShellforSQLExchange(exepath, cmdline);
                // The command file, which holds the password line, is deleted once the process has
                // exited.
                if ( File.Exists(cmdline.Trim('"')) )
                {
                    try
                    {
                        File.Delete(cmdline.Trim('"'));
                    }
                    catch ( Exception )
                    {
                    }
                }
                // The dump may appear after the process exits, so there is one 12-second wait
                // before the checks.
                if ( !File.Exists(sDestPath + "\\[" + sDatabase + "].dmp") )
                {
                    Thread.Sleep(12000);
                }
                bool benterror = false;
                writetrace("SQLErrorBackupFile path " + tmpapp + "\\SQLErrorBackupFile.txt", sApploc);
                // A non-empty SQLErrorBackupFile.txt marks the run failed even when the dump
                // exists.
                if ( File.Exists(tmpapp + "\\SQLErrorBackupFile.txt") )
                {
                    StreamReader reader = new StreamReader(tmpapp + "\\SQLErrorBackupFile.txt");
                    if ( reader != null )
                    {
                        if ( reader.ReadToEnd().Length > 0 )
                        {
                            benterror = true;
                        }
                        reader.Close();
                    }

                }
                if ( benterror )
                {
                    writetrace("Failed perform Backup SQL Backup for Database:: " + sDatabase + "Reason::SQLErrorBackupFile", sApploc);
                }
                // Success needs [database].dmp in the per-database folder, no cancel and no error
                // text.
                if ( File.Exists(sDestPath + "\\[" + sDatabase + "].dmp") && !nchkcancel && !benterror )
                {
                    writetrace("Successfully  Full Backup SQL Backup for Database:: " + sDatabase, sApploc);
                    // If writing Sqldb.ini fails, LastBkp=Failure is stored, which makes
                    // checkstatus force a full backup next time, but the run goes on and bsuccess
                    // is set to true.
                    if ( !WriteDBdetails(sServerName, sDatabase, sUsername, sPassword, backuppath, bkpType) )
                    {
                        writetrace("Unable to get dbdetails in WriteDBdetails Dofullbackup" + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                        bsuccess = true;
                    }
                    bool bsqldb = false;
                    // Sqldb.ini gets one 12-second wait if it is not there yet.
                    if ( !File.Exists(sDestPath + "\\Sqldb.ini") )
                    {
                        Thread.Sleep(12000);
                    }
                    if ( File.Exists(sDestPath + "\\Sqldb.ini") )
                    {
                        // When called from SQLDBbackup the folder was just recreated empty, so the
                        // .linc is created here with Sqldb.ini as its only entry; zipfile leaves
                        // Sqldb.ini on disk, where checkstatus looks for it.
                        bsqldb = zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\Sqldb.ini");
                    }
                    // Without Sqldb.ini in the archive the set is treated as failed:
                    // LastBkp=Failure forces a full backup next time, and the method returns with
                    // bsuccess false.
                    if ( !bsqldb )
                    {
                        writetrace("Unable to get add in Sqldb.ini  Dofullbackup" + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                        bsuccess = false;
                        return;
                    }
                    if ( !File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                    {
                        Thread.Sleep(12000);
                    }
                    // The archive's last-write time is set to now; a failure there is only traced.
                    if ( File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                    {
                        try
                        {
                            File.SetLastWriteTime(sDestPath + "\\" + sDatabase + ".linc", System.DateTime.Now);
                            writetrace("Setting the datetime ::" + System.DateTime.Now.ToString(), sApploc);

                        }
                        catch ( Exception e2 )
                        {
                            writetrace("Setting the datetime failed" + e2.ToString(), sApploc);
                        }
                    }
                    // Records the server in the instance list, then adds the database to the
                    // BackupDB list under the [<server>] section if it is not listed yet.
                    addservertoini(sServerName, backuppath);
                    StringBuilder credbuilder = new StringBuilder(1020);
                    GetPrivateProfileString(sServerName, "BackupDB", "", credbuilder, 1020, backuppath + "\\Sqlbackup.ini");
                    string credentials = credbuilder.ToString();
                    bool bdb = false;
                    // Example, with S as the separator: "Sa" plus b becomes "SaSb", and an empty
                    // list plus a becomes "Sa".
                    char csplit = (char)8;
                    if ( credentials.Length > 0 )
                    {

                        string[] servers = credentials.Split(csplit);
                        if ( servers.Length != 0 )
                        {
                            for ( int i = 0; i < servers.Length; ++i )
                            {
                                if ( servers[i] != "" )
                                {
                                    if ( servers[i] == sDatabase )
                                    {
                                        bdb = true;
                                    }
                                }
                            }
                        }

                    }
                    if ( !bdb )
                    {
                        credentials = credentials + csplit + sDatabase;
                    }
                    WritePrivateProfileString(sServerName, "BackupDB", credentials, backuppath + "\\Sqlbackup.ini");
                    bsuccess = true;
                }
                else
                {
                    // Both failure paths store LastBkp=Failure, so the next checkstatus forces a
                    // full backup again.
                    bsuccess = false;
                    if ( nchkcancel )
                    {
                        writetrace("Failed to Perform Full Backup SQL Backup for Database due cancel by user:: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                    else
                    {
                        writetrace("Failed to Perform Full Backup SQL Backup for Database:: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                }
            }
            catch ( Exception e1 )
            {
                writetrace("Error in DoFullBackup " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// To perform incrmental backup for the database
        /// </summary>
        /// <param name="sServerName"></param>
        /// <param name="sDatabase"></param>
        /// <param name="sUsername"></param>
        /// <param name="sPassword"></param>
        /// <param name="sDestPath"></param>
        /// <param name="bsuccess"></param>
        public void DoINCBackup(string sServerName, string sDatabase, string sUsername, string sPassword, string sDestPath, ref bool bsuccess)
        {

            try
            {
                // This trace runs before getlocalapp, so it uses whatever sApploc held before the
                // call.
                writetrace("Entered to Perform incremental Backup SQL Backup for Database:: " + sDatabase, sApploc);
                sApploc = getlocalapp();
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLBackupLog.txt";
                string Errorfileaname = "SQLErrorBackupFile.txt";
                string attachfilename = "SQLStatusFile.txt";
                string TracFileName = "SQLTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";
                // Cleared so a stale error file from an earlier run cannot mark this run as
                // failed.
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt") )
                {
                    try
                    {
                        File.Delete(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt");
                    }
                    catch ( Exception )
                    {
                        writetrace("Error in deleting file SQLErrorBackupFile" + sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt", sApploc);
                    }
                }
                StringBuilder bkpcount = new StringBuilder(1020);
                int nbkpcount = 1;
                // servername holds the backup root, not a server name; it is used for
                // Sqlbackup.ini and as the root passed to WriteDBdetails.
                string servername = sDestPath;
                string strtservername = "";

                if ( sServerName.Contains("\\") )
                {
                    strtservername = sServerName.Replace("\\", " ");
                    sDestPath = sDestPath + "\\" + strtservername + "\\" + sDatabase + "\\";
                }
                else
                {
                    strtservername = sServerName;
                    sDestPath = sDestPath + "\\" + sServerName + "\\" + sDatabase + "\\";
                }
                // Count from Sqldb.ini selects the log index: Count 1, left by a full backup,
                // gives index 1, and a Count n above 1 gives index n. Example: the first
                // incremental writes [db]_1.log and WriteDBdetails raises Count to 2; the next
                // writes [db]_2.log and raises it to 3.
                GetPrivateProfileString("Backup", "Count", "", bkpcount, 1020, sDestPath + "\\Sqldb.ini");
                int nbkpprevCount = 1;
                // An empty Count keeps index 1; a non-numeric one throws into the outer catch
                // before any backup runs.
                if ( bkpcount.ToString() != "" )
                {
                    nbkpcount = Convert.ToInt32(bkpcount.ToString());
                    if ( nbkpcount > 1 )
                    {
                        nbkpprevCount = nbkpcount;
                    }
                    if ( nbkpcount > 1 )
                    {
                        nbkpcount++;
                    }
                }
                // backuptype (Count + 1 when Count exceeds 1) appears only in the traced line; the
                // command file carries nbkpprevCount.
                string backuptype = nbkpcount.ToString();
                string RestoreOption = "7";
                StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                if ( writer == null )
                {
                    return;
                }
                writer.WriteLine(RestoreOption);
                writer.WriteLine(sServerName);
                writer.WriteLine("[" + sDatabase + "]");
                writer.WriteLine(sUsername);
                writer.WriteLine(sPassword);
                writer.WriteLine(sDestPath);
                writer.WriteLine(tmpapp);
                writer.WriteLine(outputfilename);
                writer.WriteLine(Errorfileaname);
                writer.WriteLine(attachfilename);
                writer.WriteLine(TracFileName);
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                // File-number line: the log index, which is also the number in the output name
                // this method waits for.
                writer.WriteLine(nbkpprevCount.ToString());
                writer.WriteLine("No Recovery");
                writer.WriteLine("No Debug");
                writer.WriteLine("");
                writer.Close();
                string cmdline1 = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]" + "\" \"" + sUsername + "\" \"******\" \""
                                         + sDestPath + "\\\" \"" + tmpapp + "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename +
                                         "\" \"" + TracFileName + "\" \"" + "\" \"" + "\" \"" + "\" \"" + backuptype + "\" \"No Recovery\"";
                
                writetrace("Incremental Backup commands :: " + outputstr, sApploc);

                // Runs with cancel polling; a cancel sets nchkcancel, and this run is then
                // reported as failed.
                this.ExecuteShellforSQLExchange(exepath, cmdline1);
                // One 12-second wait if the expected log has not appeared yet.
                if ( !File.Exists(sDestPath + "\\[" + sDatabase + "]" + "_" + nbkpprevCount.ToString() + ".log") )
                {
                    Thread.Sleep(12000);
                }
                bool benterror = false;
                if ( File.Exists(tmpapp + "\\SQLErrorBackupFile.txt") )
                {
                    StreamReader reader = new StreamReader(tmpapp + "\\SQLErrorBackupFile.txt");
                    if ( reader != null )
                    {
                        if ( reader.ReadToEnd().Length > 0 )
                        {
                            benterror = true;
                        }
                        reader.Close();
                    }
                }
                if ( benterror )
                {
                    writetrace("Failed perform Backup SQL Backup for Database:: " + sDatabase + "Reason::SQLErrorBackupFile", sApploc);
                }
                // Success needs [db]_<index>.log, no cancel and no error text; zipfile then moves
                // the log into the .linc, deleting the loose file.
                if ( File.Exists(sDestPath + "\\[" + sDatabase + "]" + "_" + nbkpprevCount.ToString() + ".log") && !nchkcancel && !benterror )
                {
                    writetrace("Successfully completed Incremental Backup for database :: " + sDatabase, sApploc);
                    if ( zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\" + "[" + sDatabase + "]" + "_" + nbkpprevCount.ToString() + ".log") )
                    {
                        // Writes BackupType INC and the raised Count to Sqldb.ini, which the next
                        // line copies into the .linc so a restore can read it from the archive.
                        WriteDBdetails(sServerName, sDatabase, sUsername, sPassword, servername, "INC");
                        StringBuilder credbuilder = new StringBuilder(1020);
                        zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\Sqldb.ini");
                        // The database is added to the BackupDB list under the [<server>] section
                        // in the same way as in DoFullBackup.
                        GetPrivateProfileString(sServerName, "BackupDB", "", credbuilder, 1020, servername + "\\Sqlbackup.ini");
                        string credentials = credbuilder.ToString();
                        char csplit = (char)8;
                        bool bdb = false;
                        if ( credentials.Length > 0 )
                        {

                            string[] servers = credentials.Split(csplit);
                            if ( servers.Length != 0 )
                            {
                                for ( int i = 0; i < servers.Length; ++i )
                                {
                                    if ( servers[i] != "" )
                                    {
                                        if ( servers[i] == sDatabase )
                                        {
                                            bdb = true;
                                        }
                                    }
                                }
                            }

                        }
                        if ( !bdb )
                        {
                            credentials = credentials + csplit + sDatabase;
                        }
                        WritePrivateProfileString(sServerName, "BackupDB", credentials, servername + "\\Sqlbackup.ini");
                        bsuccess = true;
                    }
                    else
                    {
                        // A failed zip of the log stores LastBkp=Failure, so the next checkstatus
                        // forces a full backup.
                        bsuccess = false;
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", servername + "\\Sqlbackup.ini");
                        writetrace("Failed  to complete differential Backup for database due to zip :: " + sDatabase, sApploc);
                    }
                }
                else
                {
                    bsuccess = false;

                    if ( nchkcancel )
                    {
                        writetrace("Failed to perform Incremental Backup for database due cancel by user :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", servername + "\\Sqlbackup.ini");
                    }
                    else
                    {
                        writetrace("Failed to perform Incremental Backup for database :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", servername + "\\Sqlbackup.ini");
                    }
                }
            }
            catch ( Exception e1 )
            {
                writetrace("Error in DoINCBackup " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// To zip the files to given location
        /// </summary>
        /// <param name="zipfilename"></param>
        /// <param name="addfilepath"></param>
        /// <returns></returns>
        public bool zipfile(string zipfilename, string addfilepath)
        {
            bool bsuccess = false;
            try
            {
                string fileonlyname = "";
                int lastindex = 0;
                // fileonlyname is the text after the last backslash; a path without one, or with
                // it only at position 0, leaves it empty, which affects only the Sqldb.ini check
                // and the entry removal below.
                lastindex = addfilepath.LastIndexOf("\\");
                if ( lastindex > 0 )
                {
                    fileonlyname = addfilepath.Substring(lastindex + 1);
                }

                // A new archive uses Zip64 only when sizes require it and has parallel deflate
                // turned off; the file is stored at the archive root under its own name.
                if ( !File.Exists(zipfilename) )
                {
                    using ( ZipFile zip1 = new ZipFile() )
                    {
                        zip1.ParallelDeflateThreshold = -1; // never use parallel deflate

                        zip1.UseZip64WhenSaving = Zip64Option.AsNecessary;
                        // If addfilepath does not exist, nothing is saved and false is returned.
                        if ( File.Exists(addfilepath) )
                        {
                            zip1.AddFile(addfilepath, "");
                            zip1.Save(zipfilename);
                            bsuccess = true;
                            try
                            {
                                // Every added file except one named exactly "Sqldb.ini" is deleted
                                // after saving, with one retry; the INI stays on disk because
                                // checkstatus and WriteDBdetails read it there.
                                if ( fileonlyname != "Sqldb.ini" )
                                {
                                    File.Delete(addfilepath);
                                }
                            }
                            catch ( Exception )
                            {
                                try
                                {
                                    if ( fileonlyname != "Sqldb.ini" )
                                    {
                                        File.Delete(addfilepath);
                                    }
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in deleting the file in zipfile " + e1.ToString(), sApploc);
                                }

                            }

                        }
                    }
                }
                else
                {
                    // Existing archive: the file is added to the entries already there and the
                    // archive is saved in place.
                    using ( ZipFile zip1 = ZipFile.Read(zipfilename) )
                    {
                        if ( File.Exists(addfilepath) )
                        {
                            // When AddFile throws, such as for a name already in the archive, the
                            // existing entry of that name is removed and the file added again, so
                            // re-zipping Sqldb.ini or [db]_1.dmp replaces the older copy.
                            try
                            {
                                zip1.ParallelDeflateThreshold = -1; // never use parallel deflate
                                zip1.UseZip64WhenSaving = Zip64Option.AsNecessary;
                                zip1.AddFile(addfilepath, "");
                            }
                            catch ( Exception )
                            {
                                writetrace("Adding failed removing file" + fileonlyname, sApploc);
                                zip1.RemoveEntry(fileonlyname);
                                zip1.AddFile(addfilepath, "");
                                writetrace("Successfully Added file " + addfilepath, sApploc);

                            }
                            // Save writes back to the file the archive was read from.
                            zip1.Save();
                            bsuccess = true;
                            try
                            {
                                if ( fileonlyname != "Sqldb.ini" )
                                {
                                    File.Delete(addfilepath);
                                }
                            }
                            catch ( Exception )
                            {
                                try
                                {
                                    if ( fileonlyname != "Sqldb.ini" )
                                    {
                                        File.Delete(addfilepath);
                                    }
                                }
                                catch ( Exception e1 )
                                {
                                    writetrace("Error in deleting the file zipfile " + e1.ToString(), sApploc);
                                }

                            }
                        }
                    }
                }
            }
            catch ( Exception e1 )
            {
                // Any failure in reading, adding or saving is traced and returns false, which the
                // Do*Backup methods turn into LastBkp=Failure.
                writetrace("Error in zip adding " + e1.ToString(), sApploc);
            }
            return bsuccess;
        }
        /// <summary>
        /// Differential backup into the existing chain: writes the command file with file number 1,
        /// waits for [db]_1.dmp, zips it and the refreshed Sqldb.ini into the .linc and updates the
        /// INI lists. Any failure after the process run stores LastBkp=Failure.
        /// </summary>
        public void DoDIffBackup(string sServerName, string sDatabase, string sUsername, string sPassword, string sDestPath, ref bool bsuccess)
        {

            try
            {
                // This trace runs before getlocalapp, so it uses whatever sApploc held before the
                // call.
                writetrace("Entered to perform Differential Backup for database :: " + sDatabase, sApploc);
                sApploc = getlocalapp();
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutput.txt";
                string Errorfileaname = "SQLErrorBackupFile.txt";
                string attachfilename = "SQLStatusFile.txt";
                string TracFileName = "SQLTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";

                StringBuilder bkpcount = new StringBuilder(1020);
                // Cleared so a stale error file from an earlier run cannot mark this run as
                // failed.
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt") )
                {
                    try
                    {
                        File.Delete(sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt");
                    }
                    catch ( Exception e1 )
                    {
                        writetrace("Error in deleting file SQLErrorBackupFile" + sApploc + "\\IBCOMMON\\SQLErrorBackupFile.txt" + e1.ToString(), sApploc);
                    }
                }
                int nbkpcount = 1;
                // This Count is read from Sqlbackup.ini under "<server>-><database>"; a
                // non-numeric value throws into the outer catch before any backup runs.
                GetPrivateProfileString(sServerName + "->" + sDatabase, "Count", "", bkpcount, 1020, sDestPath + "\\Sqlbackup.ini");
                if ( bkpcount.ToString() != "" )
                {
                    nbkpcount = Convert.ToInt32(bkpcount.ToString());
                }

                string strtservername = "";
                // backuppath keeps the backup root, while sDestPath becomes the per-database
                // folder.
                string backuppath = sDestPath;
                if ( sServerName.Contains("\\") )
                {
                    strtservername = sServerName.Replace("\\", " ");
                    sDestPath = sDestPath + "\\" + strtservername + "\\" + sDatabase + "\\";
                }
                else
                {
                    strtservername = sServerName;
                    sDestPath = sDestPath + "\\" + sServerName + "\\" + sDatabase + "\\";
                }

                string RestoreOption = "6";
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                {

                    // This delete has no guard of its own, so a failure throws into the outer
                    // catch before the backup runs.
                    File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");

                }
                StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                if ( writer == null )
                {
                    return;
                }
                writer.WriteLine(RestoreOption);
                writer.WriteLine(sServerName);
                writer.WriteLine("[" + sDatabase + "]");
                writer.WriteLine(sUsername);
                writer.WriteLine(sPassword);
                writer.WriteLine(sDestPath);
                writer.WriteLine(tmpapp);
                writer.WriteLine(outputfilename);
                writer.WriteLine(Errorfileaname);
                writer.WriteLine(attachfilename);
                writer.WriteLine(TracFileName);
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                // The file number is always "1": every differential is written as [db]_1.dmp, and
                // zipfile replaces the previous one in the .linc, so the archive holds only the
                // latest differential.
                writer.WriteLine("1");
                writer.WriteLine("No Recovery");
                writer.WriteLine("No Debug");
                writer.WriteLine("");
                writer.Close();
                string cmdline1 = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"*******\" \"" + sDestPath + "\\\" \"" + tmpapp +
                                       "\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
                                       "\" \"" + "\" \"" +  "\" \"" +  "\" \"" + "1" + "\" \"" + "No Recovery" + "\"";
                writetrace("Differential Backup for database commands :: " + outputstr, sApploc);
                writetrace("Differential Backup for database commands :: " + cmdline1, sApploc);

                // Runs with cancel polling; a cancel sets nchkcancel, and the run is then reported
                // as failed.
                this.ExecuteShellforSQLExchange(exepath, cmdline1);
                // One 12-second wait if the dump has not appeared yet.
                if ( !File.Exists(sDestPath + "\\" + "[" + sDatabase + "]" + "_" + "1" + ".dmp") )
                {
                    Thread.Sleep(12000);
                }
                bool benterror = false;
                if ( File.Exists(tmpapp + "\\SQLErrorBackupFile.txt") )
                {
                    StreamReader reader = new StreamReader(tmpapp + "\\SQLErrorBackupFile.txt");
                    if ( reader != null )
                    {
                        if ( reader.ReadToEnd().Length > 0 )
                        {
                            benterror = true;
                        }
                        reader.Close();
                    }
                }
                if ( benterror )
                {
                    writetrace("Failed perform Backup SQL Backup for Database:: " + sDatabase + "Reason::SQLErrorBackupFile", sApploc);
                }
                // Success needs [db]_1.dmp, no cancel and no error text in SQLErrorBackupFile.txt.
                if ( File.Exists(sDestPath + "\\" + "[" + sDatabase + "]" + "_" + "1" + ".dmp") && !nchkcancel && !benterror )
                {
                    writetrace("Completed the Differential backup.Started to compress ", sApploc);
                    // The dump goes into the .linc and its loose copy is deleted.
                    bool bzipsucess = zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\" + "[" + sDatabase + "]" + "_" + "1" + ".dmp");
                    if ( bzipsucess )
                    {
                        writetrace("Successfully completed differential Backup for database :: " + sDatabase, sApploc);
                        // BackupType DIFF and the raised Count are written to Sqldb.ini. Count
                        // still grows with each differential, so after a full backup (Count 1) the
                        // fifteenth run finds Count 15 and checkstatus forces a full backup.
                        if ( !WriteDBdetails(sServerName, sDatabase, sUsername, sPassword, backuppath, "DIFF") )
                        {
                            bsuccess = false;
                            writetrace("Unable to get dbdetails in DoDiffbackup" + sDatabase, sApploc);
                            WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                            return;
                        }
                        // Sqldb.ini gets one 12-second wait before it is zipped.
                        if ( !File.Exists(sDestPath + "\\Sqldb.ini") )
                        {
                            Thread.Sleep(12000);
                        }
                        if ( File.Exists(sDestPath + "\\Sqldb.ini") )
                        {
                            // The INI is re-zipped over its older copy in the archive, so restores
                            // see the latest BackupType and Count.
                            bzipsucess = zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\Sqldb.ini");
                        }
                        else
                        {
                            writetrace("Sqldb.ini not found .Path:: " + sDestPath + "\\Sqldb.ini", sApploc);
                            bzipsucess = false;
                        }
                        if ( !bzipsucess )
                        {
                            bsuccess = false;
                            WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                            writetrace("Failed  to complete differential Backup for database due to zip :: " + sDatabase, sApploc);
                            return;
                        }
                        // Records the server, then adds the database to the BackupDB list under
                        // the [<server>] section as DoFullBackup does.
                        addservertoini(sServerName, backuppath);
                        StringBuilder credbuilder = new StringBuilder(1020);
                        GetPrivateProfileString(sServerName, "BackupDB", "", credbuilder, 1020, backuppath + "\\Sqlbackup.ini");
                        string credentials = credbuilder.ToString();
                        char csplit = (char)8;
                        bool bdb = false;
                        if ( credentials.Length > 0 )
                        {

                            string[] servers = credentials.Split(csplit);
                            if ( servers.Length != 0 )
                            {
                                for ( int i = 0; i < servers.Length; ++i )
                                {
                                    if ( servers[i] != "" )
                                    {
                                        if ( servers[i] == sDatabase )
                                        {
                                            bdb = true;
                                        }
                                    }
                                }
                            }

                        }
                        if ( !bdb )
                        {
                            credentials = credentials + csplit + sDatabase;
                        }
                        WritePrivateProfileString(sServerName, "BackupDB", credentials, backuppath + "\\Sqlbackup.ini");
                        // bsuccess is set before the write-time step, whose failure is only
                        // traced.
                        bsuccess = true;
                        if ( !File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                        {
                            Thread.Sleep(12000);
                        }
                        if ( File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                        {
                            try
                            {
                                File.SetLastWriteTime(sDestPath + "\\" + sDatabase + ".linc", System.DateTime.Now);
                                writetrace("Setting the datetime ::" + System.DateTime.Now.ToString(), sApploc);

                            }
                            catch ( Exception e2 )
                            {
                                writetrace("Setting the datetime failed" + e2.ToString(), sApploc);
                            }
                        }

                    }
                    else
                    {
                        // A failed zip of the dump stores LastBkp=Failure, so the next checkstatus
                        // forces a full backup.
                        bsuccess = false;
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                        writetrace("Failed  to complete differential Backup for database due to zip :: " + sDatabase, sApploc);
                    }

                }
                else
                {
                    bsuccess = false;
                    if ( nchkcancel )
                    {
                        writetrace("Failed  to complete differential Backup for database due cancel by user :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                    else
                    {
                        writetrace("Failed  to complete differential Backup for database :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                }

            }
            catch ( Exception e1 )
            {
                writetrace("Error in DoDIFFBackup " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// Log backup with the same option code as DoINCBackup but a caller-supplied file number,
        /// lowercased. It does not refresh sApploc and does not clear or read
        /// SQLErrorBackupFile.txt; success depends only on the log file and the cancel flag, and
        /// the run is recorded as INC.
        /// </summary>
        public void DoLogBackup(string sServerName, string sDatabase, string sUsername, string sPassword, string sDestPath, string filenumber, ref bool bsuccess)
        {

            try
            {
                writetrace("Entered to perform Differential Backup for database :: " + sDatabase, sApploc);
                string tmpapp = sApploc + "\\IBCOMMON";
                string outputfilename = "SQLOutput.txt";
                string Errorfileaname = "SQLErrorLog.txt";
                string attachfilename = "SQLStatusFile.txt";
                string TracFileName = "SQLTraceFile.txt";
                string exepath = Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location) + "\\id_sqlbackup.exe";

                StringBuilder bkpcount = new StringBuilder(1020);
                int nbkpcount = 1;
                // This Count is read from Sqlbackup.ini; a non-numeric value throws into the outer
                // catch before any backup runs.
                GetPrivateProfileString(sServerName + "->" + sDatabase, "Count", "", bkpcount, 1020, sDestPath + "\\Sqlbackup.ini");
                if ( bkpcount.ToString() != "" )
                {
                    nbkpcount = Convert.ToInt32(bkpcount.ToString());
                }

                string strtservername = "";
                string backuppath = sDestPath;
                if ( sServerName.Contains("\\") )
                {
                    strtservername = sServerName.Replace("\\", " ");
                    sDestPath = sDestPath + "\\" + strtservername + "\\" + sDatabase + "\\";
                }
                else
                {
                    strtservername = sServerName;
                    sDestPath = sDestPath + "\\" + sServerName + "\\" + sDatabase + "\\";
                }

                // The same option code as in DoINCBackup, written first in the command file.
                string RestoreOption = "7";
                if ( File.Exists(sApploc + "\\IBCOMMON\\SQLcmd.txt") )
                {

                    File.Delete(sApploc + "\\IBCOMMON\\SQLcmd.txt");

                }
                StreamWriter writer = new StreamWriter(sApploc + "\\IBCOMMON\\SQLcmd.txt");
                if ( writer == null )
                {
                    return;
                }
                writer.WriteLine(RestoreOption);
                writer.WriteLine(sServerName);
                writer.WriteLine("[" + sDatabase + "]");
                writer.WriteLine(sUsername);
                writer.WriteLine(sPassword);
                writer.WriteLine(sDestPath);
                writer.WriteLine(tmpapp);
                writer.WriteLine(outputfilename);
                writer.WriteLine(Errorfileaname);
                writer.WriteLine(attachfilename);
                writer.WriteLine(TracFileName);
                writer.WriteLine("");
                writer.WriteLine("");
                writer.WriteLine("");
                // The same lowercased filenumber names the log this method waits for and zips,
                // [db]_<filenumber>.log.
                writer.WriteLine(filenumber.ToLower());
                writer.WriteLine("No Recovery");
                writer.WriteLine("No Debug");
                writer.WriteLine("");
                writer.Close();
                string cmdline1 = "\"" + sApploc + "\\IBCOMMON\\SQLcmd.txt\"";
                string outputstr = "\"" + RestoreOption + "\" \"" + sServerName + "\" \"[" + sDatabase + "]\" \"" + sUsername + "\" \"*******\" \"" + sDestPath + "\\\" \"" + tmpapp +
																	"\" \"" + outputfilename + "\" \"" + Errorfileaname + "\" \"" + attachfilename + "\" \"" + TracFileName +
																    "\" \"" + "\" \"" +  "\" \"" +  "\" \"" +  "1" + "\" \"" + "No Recovery" + "\"";
                writetrace("Differential Backup for database commands :: " + outputstr, sApploc);
                writetrace("Differential Backup for database commands :: " + cmdline1, sApploc);

                // Runs with cancel polling; a cancel sets nchkcancel, and the run is then reported
                // as failed.
                this.ExecuteShellforSQLExchange(exepath, cmdline1);
                // One 12-second wait if the expected log has not appeared yet.
                if ( !File.Exists(sDestPath + "\\" + "[" + sDatabase + "]" + "_" + filenumber.ToLower() + ".log") )
                {
                    Thread.Sleep(12000);
                }
                // Success needs the log file and no cancel; unlike the other backup methods, no
                // error file is consulted.
                if ( File.Exists(sDestPath + "\\" + "[" + sDatabase + "]" + "_" + filenumber.ToLower() + ".log") && !nchkcancel )
                {
                    writetrace("Completed the Differential backup.Started to compress ", sApploc);
                    // The log goes into the .linc and its loose copy is deleted.
                    bool bzipsucess = zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\" + "[" + sDatabase + "]" + "_" + filenumber.ToLower() + ".log");
                    if ( bzipsucess )
                    {
                        writetrace("Successfully completed differential Backup for database :: " + sDatabase, sApploc);
                        // Writes BackupType INC and the raised Count to Sqldb.ini, which is then
                        // re-zipped into the archive.
                        if ( !WriteDBdetails(sServerName, sDatabase, sUsername, sPassword, backuppath, "INC") )
                        {
                            bsuccess = false;
                            writetrace("Unable to get dbdetails in DoDiffbackup" + sDatabase, sApploc);
                            WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                            return;
                        }
                        if ( !File.Exists(sDestPath + "\\Sqldb.ini") )
                        {
                            Thread.Sleep(12000);
                        }
                        if ( File.Exists(sDestPath + "\\Sqldb.ini") )
                        {
                            bzipsucess = zipfile(sDestPath + "\\" + sDatabase + ".linc", sDestPath + "\\Sqldb.ini");
                        }
                        else
                        {
                            writetrace("Sqldb.ini not found .Path:: " + sDestPath + "\\Sqldb.ini", sApploc);
                            bzipsucess = false;
                        }
                        if ( !bzipsucess )
                        {
                            bsuccess = false;
                            WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                            writetrace("Failed  to complete differential Backup for database due to zip :: " + sDatabase, sApploc);
                            return;
                        }
                        // Records the server, then adds the database to the BackupDB list under
                        // the [<server>] section.
                        addservertoini(sServerName, backuppath);
                        StringBuilder credbuilder = new StringBuilder(1020);
                        GetPrivateProfileString(sServerName, "BackupDB", "", credbuilder, 1020, backuppath + "\\Sqlbackup.ini");
                        string credentials = credbuilder.ToString();
                        char csplit = (char)8;
                        bool bdb = false;
                        if ( credentials.Length > 0 )
                        {

                            string[] servers = credentials.Split(csplit);
                            if ( servers.Length != 0 )
                            {
                                for ( int i = 0; i < servers.Length; ++i )
                                {
                                    if ( servers[i] != "" )
                                    {
                                        if ( servers[i] == sDatabase )
                                        {
                                            bdb = true;
                                        }
                                    }
                                }
                            }

                        }
                        if ( !bdb )
                        {
                            credentials = credentials + csplit + sDatabase;
                        }
                        WritePrivateProfileString(sServerName, "BackupDB", credentials, backuppath + "\\Sqlbackup.ini");
                        bsuccess = true;
                        if ( !File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                        {
                            Thread.Sleep(12000);
                        }
                        if ( File.Exists(sDestPath + "\\" + sDatabase + ".linc") )
                        {
                            try
                            {
                                File.SetLastWriteTime(sDestPath + "\\" + sDatabase + ".linc", System.DateTime.Now);
                                writetrace("Setting the datetime ::" + System.DateTime.Now.ToString(), sApploc);

                            }
                            catch ( Exception e2 )
                            {
                                writetrace("Setting the datetime failed" + e2.ToString(), sApploc);
                            }
                        }
                    }
                    else
                    {
                        bsuccess = false;
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                        writetrace("Failed  to complete differential Backup for database due to zip :: " + sDatabase, sApploc);
                    }

                }
                else
                {
                    bsuccess = false;
                    if ( nchkcancel )
                    {
                        writetrace("Failed  to complete differential Backup for database due cancel by user :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                    else
                    {
                        writetrace("Failed  to complete differential Backup for database :: " + sDatabase, sApploc);
                        WritePrivateProfileString(sServerName + "->" + sDatabase, "LastBkp", "Failure", backuppath + "\\Sqlbackup.ini");
                    }
                }

            }
            catch ( Exception e1 )
            {
                writetrace("Error in DoLogBackup " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// TO check if the unc pathd or normal path
        /// </summary>
        /// <param name="sServername"></param>
        /// <param name="sDestpath"></param>
        /// <param name="dirpath"></param>
        public void checkdirectory(string sServername, string sDestpath, ref string dirpath)
        {
            try
            {
                // Appends each non-empty backslash-separated part of the server name to dirpath.
                // Example: dirpath "D:\b" and server "SRV\INST" give "D:\b\SRV\INST"; a name
                // starting with "\\" adds no empty parts.
                string[] ssarr = sServername.Split('\\');
                if ( ssarr.Length != 0 )
                {
                    for ( int i = 0; i < ssarr.Length; ++i )
                    {
                        if ( ssarr[i] != "" )
                        {
                            dirpath = dirpath + "\\" + ssarr[i];
                        }
                    }
                }
            }
            catch ( Exception e1 )
            {
                writetrace("Error in checkdirectory " + e1.ToString(), sApploc);
            }
        }
        /// <summary>
        /// ToStart the sql DB backup
        /// </summary>
        /// <param name="servername"></param>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="database"></param>
        /// <param name="backuppath"></param>
        /// <param name="schduletype"></param>
        /// <param name="bsuccess"></param>
        public void SQLDBbackup(string servername, string username, string password, string database, string backuppath, string schduletype, ref bool bsuccess)
        {
            // Receives the recovery model from checkstatus; it does not change which backup method
            // runs.
            string recoverymodel = "";
            // Clears restore mode so Checkforcancel honours sch_term.txt during the backup.
            nrestore = false;
            string strtservername = servername;
            // Sets the app path before anything is traced, so every later step writes to the
            // app-local IBCOMMON folder.
            sApploc = getlocalapp();
            nchkcancel = false;
            writetrace("Started SQL Backup for Database:: " + database, sApploc);
            // GetDBdetails next refreshes Sqlbackup.ini with the current server history, which
            // checkstatus compares with Sqldb.ini.
            writetrace("Started SQL Backup for Database:: " + database.Length.ToString(), sApploc);
            //get the dbdetails
            if ( !GetDBdetails(servername, username, password, backuppath + "\\") )
            {
                // On failure bsuccess is set false but the run continues; a later Do*Backup call
                // normally overwrites bsuccess.
                writetrace("Unable to get DBdetails " + database, sApploc);
                bsuccess = false;
            }
            // Folder form of the server name, matching the folder the Do*Backup methods build.
            if ( servername.Contains("\\") )
            {
                strtservername = servername.Replace("\\", " ");
            }
            // Decides between starting a new chain with a full backup and continuing the current
            // one.
            string backuptype = checkstatus(servername, database, backuppath, schduletype, ref recoverymodel);

            if ( backuptype.ToLower() == "fullbackup" )
            {
                // A full backup starts a new chain: the database folder is deleted, discarding the
                // old .linc, dumps and Sqldb.ini, and recreated empty before DoFullBackup runs.
                string strtsvpath = backuppath + "\\" + strtservername;
                if ( Directory.Exists(strtsvpath + "\\" + database) )
                {
                    DeleteBackupsetfolder(strtsvpath + "\\" + database);
                }
                if ( !Directory.Exists(strtsvpath) )
                {
                    Directory.CreateDirectory(strtsvpath);
                }
                if ( !Directory.Exists(strtsvpath + "\\" + database) )
                {
                    Directory.CreateDirectory(strtsvpath + "\\" + database);
                }
                // Cleared again right before the run, so a cancel noticed earlier does not count
                // against this backup.
                nchkcancel = false;
                DoFullBackup(servername, database, username, password, backuppath, schduletype, ref bsuccess);
                writetrace("Returned from DoFullBackup", sApploc);
            }
            else
            {
                if ( backuptype.ToLower() != "fullbackup" )
                {


                    // An INCREMENTALDIFF result runs DoDIffBackup for "diff" and DoINCBackup for
                    // "inc", compared without case; checkstatus returns that result only when the
                    // stored BackupType equals the schedule type.
                    if ( schduletype.ToLower() == "diff" )
                    {
                        nchkcancel = false;
                        DoDIffBackup(servername, database, username, password, backuppath, ref bsuccess);
                        writetrace("Returned from DoDIffBackup", sApploc);
                    }
                    // A schedule type other than diff or inc runs no backup in this branch and
                    // leaves bsuccess as it was.
                    if ( schduletype.ToLower() == "inc" )
                    {
                        nchkcancel = false;
                        DoINCBackup(servername, database, username, password, backuppath, ref bsuccess);
                        writetrace("Returned from DoIncBackup", sApploc);
                    }
                }
            }
        }
    }
}
