/*
 * Stores and queries the tagging SQLite database file through one shared object: file and
 * directory records, tags and their links, saved quick searches, notes, a version row and serial
 * and trial data. Callers get the object through Instance, and connections are built from ConnStr,
 * which reads the static DataFileName on every call, so changing DataFileName redirects all later
 * calls. Methods with an inDB parameter reuse the SQLiteDatabase they are given, which lets
 * NewFile, UpdateFile, NewNote and UpdateNote run their tag work on their own object. Saving tags
 * first gives each tag an Id through CreateTagIfNotExist and then inserts a link row; updates
 * delete all link rows for the record and insert them again from the in-memory lists. Query rows
 * are mapped back to DirectoryMeta or FileMeta by the ISDIRECTORY column, and to Tag, QuickSearch
 * and Note objects column by column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Data.SQLite;
using XTagger.DAL;
using XTagger.DAL.Properties;
using System.Data;

namespace XTagger.DAL
{
    /// <summary>
    /// Sealed, with private constructors, so outside this class Instance is the only way to get an
    /// object. The data file path that decides which database is used is static, so it is shared by
    /// every caller.
    /// </summary>
    public sealed class DataAccess
    {
        /// <summary>
        /// Marked volatile so that a thread reading instance outside the lock in Instance sees a
        /// fully published object once another thread has assigned it.
        /// </summary>
        private static volatile DataAccess instance;
        /// <summary>
        /// Lock object used only to guard the creation of the single instance.
        /// </summary>
        private static readonly object syncRoot = new Object();
        /// <summary>
        /// Template for the connection string. ConnStr fills {0} with DataFileName, and the double
        /// quotes keep a path with spaces as one value. Example: a file name tags.db gives data
        /// source="tags.db".
        /// </summary>
        private static string connStr = "data source=\"{0}\"";
        /// <summary>
        /// Static override for the data file path. Null means DataFileName falls back to the
        /// per-user default. It is set either through the DataFileName setter or by the constructor
        /// that takes dbPath.
        /// </summary>
        private static string _datafile = null;

        /// <summary>
        /// Query run by TestDBVersion. Only the first row it returns is read.
        /// </summary>
        private string sqlDBInfo = "select * from DBinfo";

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="DataAccess"/> class.
        /// </summary>
        private DataAccess()
        {
            // Each construction adds another listener to the process-wide Debug.Listeners
            // collection. The listener writes to Dal.LOG, resolved against the current working
            // directory. Through Instance this happens once.
            TextWriterTraceListener writer = new TextWriterTraceListener("Dal.LOG");
            Debug.Listeners.Add(writer);
            // AutoFlush writes each Debug message out at once, so the log holds everything written
            // up to the point the process stops.
            Debug.AutoFlush = true;
        }

        /// <summary>
        /// Same as the parameterless constructor, but it also sets the static data file path. That
        /// changes DataFileName for every caller, not just for this object.
        /// </summary>
        private DataAccess(string dbPath)
        {
            TextWriterTraceListener writer = new TextWriterTraceListener("Dal.LOG");
            Debug.Listeners.Add(writer);
            Debug.AutoFlush = true;
            _datafile = dbPath;
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DataAccess Instance
        {
            get
            {
                // The first check runs without the lock, so reads after the instance exists never
                // wait on syncRoot.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        // The second check inside the lock stops two threads that both saw null
                        // from each creating an instance.
                        if (instance == null)
                            instance = new DataAccess();
                    }
                }

                return instance;
            }
        }
        #endregion

        /// <summary>
        /// Gets the name of the data file.
        /// </summary>
        /// <value>The name of the data file.</value>
        public static string DataFileName
        {
            get
            {
                // An explicit path set through the setter or the constructor takes precedence over
                // the default.
                if (_datafile != null)
                    return _datafile;
                // The default is recomputed on every read, not cached. It takes the directory
                // above Application.LocalUserAppDataPath (GetDirectoryName drops its last segment)
                // and joins it with the DataFilename setting.
                string datafile =
                    Path.Combine(Path.GetDirectoryName(
                        Application.LocalUserAppDataPath), Settings.Default.DataFilename);

                return (datafile);
            }
            // Setting null restores the default. Because ConnStr reads this property on every
            // call, the new value applies to all later database calls.
            set { _datafile = value; }
        }

        public static string ConnStr
        {
            // Built fresh on each read, so it always reflects the current DataFileName.
            get { return string.Format(connStr, DataFileName); }
        }

        /// <summary>
        /// Doubles each occurrence of the quote character so the value can sit inside a literal
        /// delimited by that character. Example: a"b with quote " becomes a""b. Null passes through
        /// as null, which String.Format then writes as an empty string.
        /// </summary>
        private static string EscapeSql(string value, string quote)
        {
            return value == null ? null : value.Replace(quote, quote + quote);
        }

        #region Interface Methods


        /// <summary>
        /// A tag with an Id below 1 (0 or negative) counts as not yet stored and is inserted
        /// through NewTag, which writes the new Id into the same Tag object. Any other Id is
        /// assumed to exist, and true is returned without a database check.
        /// </summary>
        public bool CreateTagIfNotExist(Tag tag, SQLiteDatabase inDB = null)
        {
            if (tag.Id < 1)
            {
                return NewTag(tag, inDB);
            }
            else
                return true;
        }      

        public void EmptyDB()
        {
            // A fresh SQLiteDatabase on the current ConnStr does the clearing through ClearDB.
            SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
            dbExec.ClearDB();
            
        }

        public void BackupDB(String path)
        {
            // Overwrites any file already at path. The copy is taken from the DataFileName file
            // directly, not through a connection.
            File.Copy(DataFileName, path, true);
        }

        /// <summary>
        /// Returns every FILE row whose PATH starts with path, so entries in deeper folders match
        /// too. SQLite LIKE ignores ASCII case. Only double quotes are doubled, so a % or _ in path
        /// still acts as a LIKE wildcard.
        /// </summary>
        internal List<FileMetaSystemInfo> GetFilesByDirPath(string path)
        {
            List<FileMetaSystemInfo> mySearchResults = new List<FileMetaSystemInfo>();

            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                // Example: path docs produces the condition PATH like "docs%", which matches docs,
                // docs2 and docs with any suffix.
                string cmdSelect = string.Format("select * from FILE where PATH like \"{0}%\";", EscapeSql(path, "\""));
                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    // ISDIRECTORY decides the subtype: 1 gives DirectoryMeta and any other number
                    // gives FileMeta. Convert.ToInt32 throws on DBNull, so a row with a NULL
                    // ISDIRECTORY makes the whole call throw.
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    // DateTime.Parse uses the current culture. NewFile and UpdateFile store these
                    // columns in the sortable "s" pattern, which it reads back.
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    mySearchResults.Add(fileMetaSystemInfo);
                }
            }
            catch (System.Exception)
            {
                // throw; rethrows the same exception with its original stack trace, so this catch
                // adds no handling of its own.
                throw;
            }


            return mySearchResults;

          
        }

        /// <summary>
        /// Matches NAME as a prefix across all folders and returns every matching FILE row, mapped
        /// the same way as in GetFilesByDirPath.
        /// </summary>
        public List<FileMetaSystemInfo> GetFilesToExec(string name)
        {
            List<FileMetaSystemInfo> mySearchResults = new List<FileMetaSystemInfo>();

            try
            {

                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                // Example: name rep matches report.txt and Repo, because LIKE compares ASCII
                // letters without case and % allows any suffix.
                string cmdSelect = String.Format("select * from FILE where NAME like \"{0}%\"", EscapeSql(name, "\""));

                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    mySearchResults.Add(fileMetaSystemInfo);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return mySearchResults;
        }

        /// <summary>
        /// With a path, NAME and PATH must both match exactly; == is case-sensitive under SQLite's
        /// default collation. Without a path, NAME is a prefix match as in GetFilesToExec. Returns
        /// null when nothing matches.
        /// </summary>
        public FileMetaSystemInfo GetFile(string name, string path = null)
        {
            FileMetaSystemInfo ret = null;
            
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                string cmdSelect;
                if (path != null)
                {
                    cmdSelect = String.Format("select * from FILE where NAME == \"{0}\" and PATH == \"{1}\";", EscapeSql(name, "\""), EscapeSql(path, "\"")); 
                }
                else
                {
                    cmdSelect = String.Format("select * from FILE where NAME like \"{0}%\"", EscapeSql(name, "\""));   
                }
                
                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    // Each matching row overwrites ret, so when several rows match, the last row
                    // SQLite returns becomes the result.
                    ret = fileMetaSystemInfo;
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Looks the record up again by file.Id alone; the argument's name and path are ignored.
        /// Returns a new object of the stored subtype, or null when no row has that Id.
        /// </summary>
        public FileMetaSystemInfo GetFile(FileMetaSystemInfo file)
        {
            FileMetaSystemInfo ret = null;

            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                while (SQLiteDatabase.Writing);
                // The integer Id is formatted straight into the query, so no quoting is needed.
                string cmdSelect = String.Format("select * from FILE where FILE_ID == {0};", file.Id);

                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    ret = fileMetaSystemInfo;
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            return ret;
        }

        

        /// <summary>
        /// Returns every FILE row with no ORDER BY, so the order is whatever SQLite produces.
        /// </summary>
        public List<FileMetaSystemInfo> GetFile()
        {
            List<FileMetaSystemInfo> mySearchResults = new List<FileMetaSystemInfo>();
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                String cmdSelect = "select * from FILE;";
                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    mySearchResults.Add(fileMetaSystemInfo);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Returns the files that carry every tag in the array (AND), by intersecting one per-tag
        /// query for each element. The array needs at least one element: tag[0] is read before the
        /// loop, so an empty array throws IndexOutOfRangeException.
        /// </summary>
        public List<FileMetaSystemInfo> GetFileByTags(Tag[] tag)
        {
            List<FileMetaSystemInfo> mySearchResults = new List<FileMetaSystemInfo>();

            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                string cmdSelect = String.Format("select file.* from file, file_tag where file_tag.TAG_ID == {0} and file_tag.FILE_ID == file.FILE_ID",tag[0].Id);

                for (int i = 1; i < tag.Length; i++)
                {
                    string tmpCmd = String.Format("select file.* from file, file_tag where file_tag.TAG_ID == {0} and file_tag.FILE_ID == file.FILE_ID", tag[i].Id);

                    // Each round wraps the query built so far. For Ids 3 and 7 the result is
                    // select * from (<files with tag 3> intersect <files with tag 7>); a third tag
                    // wraps that again. INTERSECT also removes duplicate rows.
                    cmdSelect = String.Format("select * from ({0} intersect {1})",cmdSelect, tmpCmd);
                }

                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    FileMetaSystemInfo fileMetaSystemInfo;
                    if (Convert.ToInt32(row["ISDIRECTORY"]) == 1)
                    {
                        fileMetaSystemInfo = new DirectoryMeta();
                    }
                    else
                    {
                        fileMetaSystemInfo = new FileMeta();
                    }
                    fileMetaSystemInfo.Id = Convert.ToInt32(row["FILE_ID"]);
                    fileMetaSystemInfo.Name = row["NAME"].ToString();
                    fileMetaSystemInfo.CreationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    fileMetaSystemInfo.LastAccessDateTime = DateTime.Parse(row["LASTACCESS_DATETIME"].ToString());
                    fileMetaSystemInfo.LastWriteDateTime = DateTime.Parse(row["LASTWRITE_DATETIME"].ToString());
                    fileMetaSystemInfo.Path = row["PATH"].ToString();
                    mySearchResults.Add(fileMetaSystemInfo);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Joins TAG with FILE_TAG to list one file's tags. Pass inDB to run on a caller's
        /// SQLiteDatabase; otherwise a new one is created.
        /// </summary>
        public List<Tag> GetFileTags(int fileId, SQLiteDatabase inDB = null)
        {
            List<Tag> tagList = new List<Tag>();
            try
            {
                SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

                string cmdSelect = String.Format("select TAG.TAG_ID, NAME, COLOR, ISGENERATED from TAG, FILE_TAG where FILE_TAG.FILE_ID == {0} and TAG.TAG_ID == FILE_TAG.TAG_ID;", fileId);
                DataTable tblBrowsedTagsByFile = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tblBrowsedTagsByFile.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    Boolean isGenerated;
                    // ISGENERATED is stored from bool.ToString(), that is True or False, which
                    // TryParse reads back. Any other stored text leaves IsGenerated at the value a
                    // new Tag starts with.
                    if( Boolean.TryParse(row["ISGENERATED"].ToString(),out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }
                    tagList.Add(tag);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return tagList;            
        }

        /// <summary>
        /// Lists a directory's auto tags by joining TAG with AUTO_TAG on DIR_ID. The inDB rule is
        /// the same as in GetFileTags.
        /// </summary>
        internal List<Tag> GetDirAutoTags(int dirId, SQLiteDatabase inDB = null)
        {
            List<Tag> tagList = new List<Tag>();
            try
            {
                SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

                string cmdSelect = String.Format("select TAG.TAG_ID, NAME, COLOR, ISGENERATED from TAG, AUTO_TAG where AUTO_TAG.DIR_ID == {0} and TAG.TAG_ID == AUTO_TAG.TAG_ID;", dirId);
                DataTable tblBrowsedTagsByFile = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tblBrowsedTagsByFile.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    Boolean isGenerated;
                    if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }
                    tagList.Add(tag);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return tagList;   
        }

        /// <summary>
        /// Returns every saved quick search with its Id, name, position and toolbar. Tags are not
        /// filled in here; GetQSTags loads them by the search's Id.
        /// </summary>
        public List<QuickSearch> GetQuickSearch()
        {
            List<QuickSearch> mySearchResults = new List<QuickSearch>();
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                String cmdSelect = "select * from QUICK_SEARCH;";
                DataTable tableBrowsedFiles = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    QuickSearch quickSearch = new QuickSearch();
                    quickSearch.Id = Convert.ToInt32(row["QUICK_SEARCH_ID"]);
                    quickSearch.Name = row["NAME"].ToString();
                    // Convert.ToInt32 throws on a NULL POSITION or TOOLBAR, and that aborts the
                    // whole list.
                    quickSearch.Position = Convert.ToInt32(row["POSITION"]);
                    quickSearch.Toolbar = Convert.ToInt32(row["TOOLBAR"]);

                    mySearchResults.Add(quickSearch);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Lists the tags linked to one quick search through QS_TAG, parsing ISGENERATED as the
        /// other tag readers do.
        /// </summary>
        public List<Tag> GetQSTags(int qsID)
        {
            List<Tag> mySearchResults = new List<Tag>();
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                String cmdSelect = String.Format("select TAG.TAG_ID, NAME, COLOR, ISGENERATED from TAG, QS_TAG where QS_TAG.QS_ID == {0} and TAG.TAG_ID == QS_TAG.TAG_ID;", qsID);
                DataTable tableBrowsedTags = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedTags.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    Boolean isGenerated;
                    if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }
                    mySearchResults.Add(tag);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Lists every tag with a usage count. The correlated subquery looks the count up in
        /// TAG_USAGE by NAME, not by TAG_ID.
        /// </summary>
        public List<Tag> GetTag()
        {
            List<Tag> mySearchResults = new List<Tag>();
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);
                String cmdSelect = "SELECT  TAG_ID, TAG.NAME, COLOR, ISGENERATED, (select COUNT from TAG_USAGE where TAG_USAGE.NAME == TAG.NAME) COUNT FROM TAG;";
                DataTable tableBrowsedTags = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedTags.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    int tmpCount;
                    // A tag with no TAG_USAGE row gets NULL from the subquery. DBNull.ToString()
                    // gives an empty string, TryParse fails, and UsageCount is set to 0.
                    if (Int32.TryParse(row["COUNT"].ToString(),out tmpCount))
                    {
                        tag.UsageCount = tmpCount;
                    }
                    else
                    {
                        tag.UsageCount = 0;
                    }

                    Boolean isGenerated;
                    if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }

                    mySearchResults.Add(tag);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Finds the files that carry all the given tags, then returns the other tags found on
        /// those files, each with its TAG_USAGE count. As in GetFileByTags, the array must not be
        /// empty.
        /// </summary>
        public List<Tag> GetRelatedTags(Tag[] tags)
        {
            List<Tag> mySearchResults = new List<Tag>();

            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                string cmdSelect = String.Format("select FILE_ID from file_tag where file_tag.TAG_ID == {0}", tags[0].Id);
                // Comma-separated list of the input Ids, used below to leave the input tags out of
                // the result.
                string ids = tags[0].Id.ToString();
                for (int i = 1; i < tags.Length; i++)
                {
                    string tmpCmd = String.Format("select FILE_ID from file_tag where file_tag.TAG_ID == {0}", tags[i].Id);

                    cmdSelect = String.Format("select * from ({0} intersect {1})", cmdSelect, tmpCmd);
                    // Example: Ids 3 and 7 give ids "3,7" and a FILE_ID query that intersects the
                    // tag-3 and tag-7 link sets.
                    ids += "," + tags[i].Id;
                }
                    // The outer query joins TAG to every tag link on the matching files and groups
                    // by TAG_ID, so each related tag comes back once. It excludes the input Ids
                    // through not in and reads COUNT by name from TAG_USAGE, as GetTag does.
                    cmdSelect = String.Format("select *, (select COUNT from TAG_USAGE where TAG_USAGE.NAME == TAG.NAME) COUNT from tag, ( select tag_id from file_tag where file_tag.FILE_ID in (select file_id from file_tag where file_tag.FILE_ID in ({0}))) res where tag.TAG_ID == res.TAG_ID and TAG.TAG_ID not in ({1}) group by TAG.TAG_ID", cmdSelect, ids);

                    DataTable tableBrowsedTags = dbExec.GetDataTable(cmdSelect);
                    foreach (DataRow row in tableBrowsedTags.Rows)
                    {
                        Tag tag = new Tag();
                        tag.Id = Convert.ToInt32(row["TAG_ID"]);
                        tag.Name = row["NAME"].ToString();
                        int tmpCount;
                        if (Int32.TryParse(row["COUNT"].ToString(), out tmpCount))
                        {
                            tag.UsageCount = tmpCount;
                        }
                        else
                        {
                            tag.UsageCount = 0;
                        }
                        Boolean isGenerated;
                        if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                        {
                            tag.IsGenerated = isGenerated;
                        }
                        // Contains compares with Tag.Equals, so what counts as a duplicate here
                        // depends on that method.
                        if (!mySearchResults.Contains(tag))
                        {
                            mySearchResults.Add(tag);
                        }
                    }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Finds the directory row by exact path and name, with ISDIRECTORY = 1, and returns the
        /// tags linked to it through AUTO_TAG. This query uses single-quoted literals, so EscapeSql
        /// doubles single quotes: a path a'b is written as 'a''b'.
        /// </summary>
        public List<Tag> getAutoTagsFromPath(string path, string dirName)
        {
            List<Tag> mySearchResults = new List<Tag>();

            try
              {

                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                string cmdSelect = String.Format("select tag.* from file,tag, auto_tag where file.path = '{0}' and file.name = '{1}' and file.ISDIRECTORY = 1 and tag.tag_id = auto_tag.TAG_ID and file.file_id = auto_tag.DIR_ID;", EscapeSql(path, "'"), EscapeSql(dirName, "'"));
                DataTable tableBrowsedTags = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedTags.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    Boolean isGenerated;
                    if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }
                    mySearchResults.Add(tag);
                }
              }
              catch (System.Exception)
              {
                  throw;
              }
            return mySearchResults;
        } 

        /// <summary>
        /// Builds a FileMetaSystemInfo from the file system entry through GetNew on a throwaway
        /// instance, then stores it with the main overload on a new connection.
        /// </summary>
        public bool NewFile(System.IO.FileSystemInfo fileSystemInfo)
        {
            FileMetaSystemInfo fileMetaSystemInfo = new FileMetaSystemInfo();
            FileMetaSystemInfo dbFile = fileMetaSystemInfo.GetNew(fileSystemInfo);
            return NewFile(dbFile);
        }


        /// <summary>
        /// Inserts one FILE row and writes the new row id into fileMetaSystemInfo.Id. It then
        /// stores the tags and, for a DirectoryMeta, the auto tags, all through the same
        /// SQLiteDatabase. When the FILE insert reports failure it returns false and writes nothing
        /// else.
        /// </summary>
        public bool NewFile(FileMetaSystemInfo fileMetaSystemInfo, SQLiteDatabase inDB = null)
        {
            SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            // The "s" format gives text in the yyyy-MM-ddTHH:mm:ss pattern, which sorts as text in
            // time order. The ORDER BY in IsVersionInValid and TrialDayLeft relies on that.
            searchDictionary.Add("CREATION_DATETIME", fileMetaSystemInfo.CreationDateTime.ToString("s"));
            searchDictionary.Add("LASTACCESS_DATETIME", fileMetaSystemInfo.LastAccessDateTime.ToString("s"));
            searchDictionary.Add("LASTWRITE_DATETIME", fileMetaSystemInfo.LastWriteDateTime.ToString("s"));
            // Values are bound as parameters by the insert, so NAME and PATH are stored as they are.
            searchDictionary.Add("NAME", fileMetaSystemInfo.Name);
            // A null Path is replaced with an empty string on the caller's object as well, before
            // it is stored.
            if (fileMetaSystemInfo.Path == null)
                fileMetaSystemInfo.Path = String.Empty;
            searchDictionary.Add("PATH", fileMetaSystemInfo.Path);
            // GetType() == typeof(DirectoryMeta) matches that exact type only, not a subclass. For
            // files, ISDIRECTORY is left out of the insert.
            if (fileMetaSystemInfo.GetType() == typeof(DirectoryMeta))
                searchDictionary.Add("ISDIRECTORY", "1");
            int id;
            try
            {
                
                if (dbExec.Insert("FILE", searchDictionary, out id))
                {
                    fileMetaSystemInfo.Id = id;
                    // Tags without an Id are created first, so tag.Id is valid for the link row.
                    // Example: a new tag with Id 0 is inserted, receives Id 12, and then FILE_TAG
                    // gets the pair (new file id, 12).
                    if (fileMetaSystemInfo.Tags.Count > 0)
                    {
                        foreach (var tag in fileMetaSystemInfo.Tags)
                        {
                            CreateTagIfNotExist(tag, dbExec);
                            NewFileTag(id, tag.Id, dbExec);
                        }
                    }
                    // The cast cannot fail here because the && tests the exact type first. Auto
                    // tags are linked in AUTO_TAG to the directory's new Id.
                    if ((fileMetaSystemInfo.GetType() == typeof(DirectoryMeta)) && ((DirectoryMeta)fileMetaSystemInfo).AutoTags.Count > 0)
                    {
                        foreach (var tag in ((DirectoryMeta)fileMetaSystemInfo).AutoTags)
                        {
                            CreateTagIfNotExist(tag, dbExec);
                            NewAutoTag(fileMetaSystemInfo.Id, tag.Id, dbExec);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public bool deleteFile(FileMetaSystemInfo fileMetaSystemInfo)
        {
            // Removes the row with its tag and auto tag links.
            using (SQLiteConnection conn = new SQLiteConnection(ConnStr))
            using (SQLiteCommand cmd = new SQLiteCommand("delete from FILE_TAG where FILE_ID = @id; delete from AUTO_TAG where DIR_ID = @id; delete from FILE where FILE_ID = @id;", conn))
            {
                cmd.Parameters.AddWithValue("@id", fileMetaSystemInfo.Id);
                conn.Open();
                cmd.ExecuteNonQuery();
            }
            return true;
        }


        /// <summary>
        /// Inserts the QUICK_SEARCH row and stores the new Id on quickSearch, then creates any
        /// missing tags and links each one in QS_TAG. CreateTagIfNotExist and NewQSTag get no
        /// database argument here, so each of them creates its own SQLiteDatabase.
        /// </summary>
        public bool NewQuickSearch(QuickSearch quickSearch)
        {
            SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("NAME", quickSearch.Name);
            searchDictionary.Add("POSITION", quickSearch.Position.ToString());
            searchDictionary.Add("TOOLBAR", quickSearch.Toolbar.ToString());
            int id;
            try
            {
                
                if (dbExec.Insert("QUICK_SEARCH", searchDictionary, out id))
                {
                    quickSearch.Id = id;
                    if (quickSearch.Tags.Count > 0 )
                    {
                        foreach (var tag in quickSearch.Tags)
                        {
                            CreateTagIfNotExist(tag);
                            NewQSTag(id, tag.Id);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds one FILE_TAG link. The row id from Insert is discarded and Insert's success flag is
        /// returned.
        /// </summary>
        public bool NewFileTag(int FileId, int TagId, SQLiteDatabase inDB = null)
        {
            SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("FILE_ID", FileId.ToString());
            searchDictionary.Add("TAG_ID", TagId.ToString());
            try
            {
                int id;
                return dbExec.Insert("FILE_TAG", searchDictionary, out id);
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        
        /// <summary>
        /// Adds one AUTO_TAG link between a directory's FILE_ID and a tag, returning Insert's
        /// success flag.
        /// </summary>
        public bool NewAutoTag(int DirId, int TagId, SQLiteDatabase inDB = null)
        {
            SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("DIR_ID", DirId.ToString());
            searchDictionary.Add("TAG_ID", TagId.ToString());
            try
            {
                int id;
                return dbExec.Insert("AUTO_TAG", searchDictionary, out id);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds one QS_TAG link. There is no inDB parameter, so this always uses a new
        /// SQLiteDatabase.
        /// </summary>
        public bool NewQSTag(int QsId, int TagId)
        { 
            SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("QS_ID", QsId.ToString());
            searchDictionary.Add("TAG_ID", TagId.ToString());
            try
            {
                int id;
                return dbExec.Insert("QS_TAG", searchDictionary, out id);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Writes ISGENERATED as True or False text and COLOR through its ToString. On success the
        /// generated Id is written into newTag, and CreateTagIfNotExist callers need that Id for
        /// the link row that follows.
        /// </summary>
        public bool NewTag(Tag newTag, SQLiteDatabase inDB = null)
        {

            SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("NAME", newTag.Name);
            searchDictionary.Add("ISGENERATED", newTag.IsGenerated.ToString());
            searchDictionary.Add("COLOR", newTag.Color.ToString());
            
            int id;
            try
            {

                bool success = dbExec.Insert("TAG", searchDictionary, out id);
                if (success)
                {
                    newTag.Id = id;
                }
                return success;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Compares Major and Minor from the first DBinfo row with the DBExpectedVersionMajor and
        /// DBExpectedVersionMinor settings. It returns match only when both are equal.
        /// </summary>
        public DataFileVersionResult TestDBVersion()
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(ConnStr))
                {
                    SQLiteCommand cmd = new SQLiteCommand(this.sqlDBInfo, conn);
                    SQLiteDataReader dr = null;
                    conn.Open();

                    // CloseConnection makes disposing the reader close the connection; the outer
                    // using then disposes the connection object.
                    using (dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                    {
                        long major = 0, minor = 0;
                        // With no DBinfo row, both values stay 0 and are compared with the
                        // settings as 0.
                        if (dr.Read())
                        {
                            // The cast to long expects 64-bit integer values, which is how this
                            // provider returns SQLite integers. Any other stored type throws
                            // InvalidCastException.
                            major = (long)(dr["Major"]);
                            minor = (long)(dr["Minor"]);
                        }
                        // int.Parse throws FormatException if a setting is not a whole number.
                        long expected_major = int.Parse(Settings.Default.DBExpectedVersionMajor);
                        long expected_minor = int.Parse(Settings.Default.DBExpectedVersionMinor);
                        if (expected_major != major || expected_minor != minor)
                            return DataFileVersionResult.nomatch;
                        else
                        {

                            return DataFileVersionResult.match;
                        }
                    }
                 }
               
            }
            catch (System.Exception)
            {
                throw;
            }

           
        }

        /// <summary>
        /// Requires an Id other than 0, meaning a record that has already been stored; otherwise it
        /// throws. It rewrites every FILE column, then replaces all FILE_TAG rows for the file with
        /// links for the current Tags list. For a DirectoryMeta, the AUTO_TAG rows are replaced the
        /// same way.
        /// </summary>
        public bool UpdateFile(FileMetaSystemInfo fileMetaSystemInfo, SQLiteDatabase inDB = null)
        {
            if (fileMetaSystemInfo.Id == 0)
            {
                throw new Exception("file has no ID, therefore should be inserted first");
            }
            SQLiteDatabase dbModify = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> modifyDictionary = new Dictionary<string, string>();
            modifyDictionary.Add("CREATION_DATETIME", fileMetaSystemInfo.CreationDateTime.ToString("s"));
            modifyDictionary.Add("LASTACCESS_DATETIME", fileMetaSystemInfo.LastAccessDateTime.ToString("s"));
            modifyDictionary.Add("LASTWRITE_DATETIME", fileMetaSystemInfo.LastWriteDateTime.ToString("s"));
            modifyDictionary.Add("NAME", fileMetaSystemInfo.Name);
            // Unlike NewFile, a null Path is not replaced here.
            modifyDictionary.Add("PATH", fileMetaSystemInfo.Path);
            if (fileMetaSystemInfo.GetType() == typeof(DirectoryMeta))
                modifyDictionary.Add("ISDIRECTORY", "1");
            try
            {
                // Example condition: FILE.FILE_ID = 42. Tag links are changed only when the row
                // update reports success; on false nothing else is written and false is returned.
                if (dbModify.Update("FILE", modifyDictionary, String.Format("{0}.{1} = {2}", "FILE", "FILE_ID", fileMetaSystemInfo.Id)))
                {
                    // Deleting before inserting again means a tag dropped from the list loses its
                    // link, and a tag still in the list is linked exactly once more.
                    dbModify.Delete("FILE_TAG", String.Format("{0}.{1} = {2}", "FILE_TAG", "FILE_ID", fileMetaSystemInfo.Id));
                    foreach (var tag in fileMetaSystemInfo.Tags)
                    {
                        CreateTagIfNotExist(tag, dbModify);
                        NewFileTag(fileMetaSystemInfo.Id, tag.Id, dbModify);
                    }
                    // For a plain file, the AUTO_TAG rows are left as they are.
                    if (fileMetaSystemInfo.GetType() == typeof(DirectoryMeta))
                    {
                        dbModify.Delete("AUTO_TAG", String.Format("{0}.{1} = {2}", "AUTO_TAG", "DIR_ID", fileMetaSystemInfo.Id));
                        if (((DirectoryMeta)fileMetaSystemInfo).AutoTags.Count > 0)
                        {
                            foreach (var tag in ((DirectoryMeta)fileMetaSystemInfo).AutoTags)
                            {
                                CreateTagIfNotExist(tag, dbModify);
                                NewAutoTag(fileMetaSystemInfo.Id, tag.Id, dbModify);
                            }
                        }
                    }
                } 
                else
                    return false;

            }
            catch (System.Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Requires an Id other than 0. It updates the QUICK_SEARCH row, clears its QS_TAG rows and
        /// links the current tags. It returns true only when the update succeeded and Tags is
        /// non-empty; with an empty list the links are still cleared and false is returned.
        /// </summary>
        public bool UpdateQuickSearch(QuickSearch quickSearch)
        {
            if (quickSearch.Id == 0)
            {
                throw new Exception("file has no ID, therefore should be inserted first");
            }
            SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);

            Dictionary<string, string> modifyDictionary = new Dictionary<string, string>();
            modifyDictionary.Add("NAME", quickSearch.Name);
            modifyDictionary.Add("POSITION", quickSearch.Position.ToString());
            modifyDictionary.Add("TOOLBAR", quickSearch.Toolbar.ToString());

            try
            {
                if (dbModify.Update("QUICK_SEARCH", modifyDictionary, String.Format("{0}.{1} = {2}", "QUICK_SEARCH", "QUICK_SEARCH_ID", quickSearch.Id)))
                {
                    dbModify.Delete("QS_TAG", String.Format("{0}.{1} = {2}", "QS_TAG", "QS_ID", quickSearch.Id));
                    if (quickSearch.Tags.Count > 0)
                    {
                        foreach (var tag in quickSearch.Tags)
                        {
                            CreateTagIfNotExist(tag);
                            NewQSTag(quickSearch.Id, tag.Id);
                        }
                        return true;
                    }
                }

                return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the QUICK_SEARCH row, then removes the QS_TAG row for each tag in
        /// quickSearch.Tags, one call per tag. It returns true only when Tags is non-empty; the row
        /// delete runs either way.
        /// </summary>
        public bool deleteQuickSearch(QuickSearch quickSearch)
        {
            try
            {
                SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);
                dbModify.Delete("QUICK_SEARCH", String.Format("{0}.{1} = {2}", "QUICK_SEARCH", "QUICK_SEARCH_ID", quickSearch.Id));
                if (quickSearch.Tags.Count > 0)
                {
                    foreach (var tag in quickSearch.Tags)
                    {
                        DeleteQSTags(quickSearch.Id, tag.Id);
                    }
                    return true;
                }

                return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Removes a single link. Example: qsId 4 and tagId 9 give the condition QS_TAG.QS_ID = 4
        /// AND QS_TAG.TAG_ID = 9.
        /// </summary>
        private void DeleteQSTags(int qsId, int tagId)
        {
            try
            {
                SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);
                dbModify.Delete("QS_TAG", String.Format("{0}.{1} = {2} AND {0}.{3} = {4}", "QS_TAG", "QS_ID",qsId, "TAG_ID", tagId));
            }
            catch (System.Exception)
            {
                throw;
            }
            return;
        }

        /// <summary>
        /// Requires an Id other than 0. It rewrites NAME, COLOR and ISGENERATED for that TAG_ID and
        /// returns Update's success flag.
        /// </summary>
        public bool UpdateTag(Tag tag)
        {
            if (tag.Id == 0)
            {
                throw new Exception("tag has no ID, therefore should be inserted first");
            }
            SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);

            Dictionary<string, string> modifyDictionary = new Dictionary<string, string>();
            modifyDictionary.Add("NAME", tag.Name);
            modifyDictionary.Add("COLOR", tag.Color.ToString());
            modifyDictionary.Add("ISGENERATED", tag.IsGenerated.ToString());
            
            try
            {
                return dbModify.Update("TAG", modifyDictionary, String.Format("{0}.{1} = {2}", "TAG", "TAG_ID", tag.Id));
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Deletes the TAG row, then its QS_TAG and FILE_TAG links, each through a separate Delete
        /// call. It returns true unless one of them throws.
        /// </summary>
        public bool deleteTag(Tag tag)
        {
            try
            {
                SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);
                dbModify.Delete("TAG", String.Format("{0}.{1} = {2}", "TAG", "TAG_ID", tag.Id));
                dbModify.Delete("QS_TAG", String.Format("{0}.{1} = {2}", "QS_TAG", "TAG_ID", tag.Id));
                dbModify.Delete("FILE_TAG", String.Format("{0}.{1} = {2}", "FILE_TAG", "TAG_ID", tag.Id));

                return true;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

      
        #endregion

        /// <summary>
        /// Returns false at once when a serial is stored. Otherwise it reads the oldest
        /// CREATION_DATETIME in FILE and returns true once that moment plus 30 days lies before
        /// now. With no FILE rows it returns false.
        /// </summary>
        public bool IsVersionInValid()
        {
            try
            {
                SQLiteDatabase dbName = new SQLiteDatabase(ConnStr);

                string serial = GetSerial();
                if( serial != String.Empty)
                    return false;

                string cmdSelect = string.Format("select CREATION_DATETIME from file order by CREATION_DATETIME asc LIMIT 1");

                DataTable tableBrowsedFiles = dbName.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    DateTime creationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    DateTime invalidation = creationDateTime.AddDays(30);
                    // Example: an oldest creation 31 days ago gives an invalidation one day in the
                    // past, Compare returns a negative value, and the result is true. At 29 days
                    // ago the result is false.
                    if (DateTime.Compare(invalidation, DateTime.Now) < 0)
                        return true;
                    
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return false;

        }

        /// <summary>
        /// Returns 99 when a serial is stored and 30 when FILE is empty. Otherwise it returns the
        /// whole days from now until the oldest CREATION_DATETIME plus 31 days.
        /// </summary>
        public int TrialDayLeft()
        {
            try
            {
                SQLiteDatabase dbName = new SQLiteDatabase(ConnStr);

                string serial = GetSerial();
                if (serial != String.Empty)
                    return 99;

                string cmdSelect = string.Format("select CREATION_DATETIME from file order by CREATION_DATETIME asc LIMIT 1");

                DataTable tableBrowsedFiles = dbName.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    DateTime creationDateTime = DateTime.Parse(row["CREATION_DATETIME"].ToString());
                    DateTime invalidation = creationDateTime.AddDays(31);
                    // TimeSpan.Days truncates toward zero: an oldest creation 10.5 days ago leaves
                    // 20.5 days, reported as 20. After that point has passed, the value goes
                    // negative.
                    return (invalidation - DateTime.Now).Days;

                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return 30;

        }

        /// <summary>
        /// Returns SERIAL from the first INFO row where it is not null, or an empty string when
        /// there is none. IsVersionInValid and TrialDayLeft skip their date check for any non-empty
        /// result.
        /// </summary>
        public string GetSerial()
        {
            try
            {
                SQLiteDatabase dbName = new SQLiteDatabase(ConnStr);

                string cmdSelect = string.Format("select * from INFO where serial is not null");

                DataTable tableBrowsedFiles = dbName.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedFiles.Rows)
                {
                    string serial = row["SERIAL"].ToString();
                    return serial;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes by updating the INFO row with ID 1, setting SERIAL and CREATION_DATE to the
        /// current time in "s" format. If that row does not exist, nothing is written and the
        /// method returns whatever Update reports.
        /// </summary>
        public bool InsertSerial(string input)
        {
            SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);

            Dictionary<string, string> modifyDictionary = new Dictionary<string, string>() { { "SERIAL", input }, { "CREATION_DATE", DateTime.Now.ToString("s") } };

            try
            {
                return dbModify.Update("INFO", modifyDictionary, String.Format("{0}.{1} = {2}", "INFO", "ID", "1"));
            }
            catch (System.Exception)
            {
                throw;
            }
        }       

        /// <summary>
        /// Inserts the NOTE row and stores the new Id on note, then creates any missing tags and
        /// links each one in NOTE_TAG on the same SQLiteDatabase. It returns false without touching
        /// tags when the insert reports failure.
        /// </summary>
        public bool NewNote(Note note, SQLiteDatabase inDB = null)
        {
            SQLiteDatabase dbExec = inDB==null?new SQLiteDatabase(ConnStr):inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>() { { "NOTE", note.Text } };
            
            int id;
            try
            {
                
                if (dbExec.Insert("NOTE", searchDictionary, out id))
                {
                    note.Id = id;
                    if (note.Tags.Count > 0)
                    {
                        foreach (var tag in note.Tags)
                        {
                            CreateTagIfNotExist(tag, dbExec);
                            NewNoteTag(id, tag.Id, dbExec);
                        }
                    }
                    return true;
                }
                else
                    return false;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Adds one NOTE_TAG link and returns Insert's success flag. The new row id is discarded.
        /// </summary>
        public bool NewNoteTag(int noteId, int tagId, SQLiteDatabase inDB = null)
        {
            SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> searchDictionary = new Dictionary<string, string>();
            searchDictionary.Add("NOTE_ID", noteId.ToString());
            searchDictionary.Add("TAG_ID", tagId.ToString());
            try
            {
                int id;
                return dbExec.Insert("NOTE_TAG", searchDictionary, out id);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Joins TAG with NOTE_TAG to list one note's tags, parsing ISGENERATED as the other tag
        /// readers do. The inDB rule is the same as in GetFileTags.
        /// </summary>
        public List<Tag> GetNoteTags(int noteId, SQLiteDatabase inDB = null)
        {
            List<Tag> tagList = new List<Tag>();
            try
            {
                SQLiteDatabase dbExec = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

                string cmdSelect = String.Format("select TAG.TAG_ID, NAME, COLOR, ISGENERATED from TAG, NOTE_TAG where NOTE_TAG.NOTE_ID == {0} and TAG.TAG_ID == NOTE_TAG.TAG_ID;", noteId);
                DataTable tblBrowsedTagsByNote = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tblBrowsedTagsByNote.Rows)
                {
                    Tag tag = new Tag();
                    tag.Id = Convert.ToInt32(row["TAG_ID"]);
                    tag.Name = row["NAME"].ToString();
                    Boolean isGenerated;
                    if (Boolean.TryParse(row["ISGENERATED"].ToString(), out isGenerated))
                    {
                        tag.IsGenerated = isGenerated;
                    }
                    tagList.Add(tag);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return tagList;
        }

        /// <summary>
        /// Returns the notes that carry every given tag, built from the same nested INTERSECT as
        /// GetFileByTags. An empty array throws at tag[0]. Only Id and Text are filled; Tags are
        /// loaded separately by GetNoteTags.
        /// </summary>
        public List<Note> GetNotesByTags(Tag[] tag)
        {
            List<Note> mySearchResults = new List<Note>();
            try
            {
                SQLiteDatabase dbExec = new SQLiteDatabase(ConnStr);

                string cmdSelect = String.Format("select note.* from note, note_tag where note_tag.TAG_ID == {0} and note_tag.NOTE_ID == note.NOTE_ID", tag[0].Id);

                for (int i = 1; i < tag.Length; i++)
                {
                    string tmpCmd = String.Format("select note.* from note, note_tag where note_tag.TAG_ID == {0} and note_tag.NOTE_ID == note.NOTE_ID", tag[i].Id);

                    cmdSelect = String.Format("select * from ({0} intersect {1})", cmdSelect, tmpCmd);
                }

                DataTable tableBrowsedNotes = dbExec.GetDataTable(cmdSelect);
                foreach (DataRow row in tableBrowsedNotes.Rows)
                {
                    Note note = new Note();
                    note.Id = Convert.ToInt32(row["NOTE_ID"]);
                    note.Text = row["NOTE"].ToString();
                    mySearchResults.Add(note);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            return mySearchResults;
        }

        /// <summary>
        /// Requires an Id other than 0. It updates the note text, then replaces all NOTE_TAG rows
        /// for the note with links for the current Tags list. It returns false, without touching
        /// links, when the update reports failure.
        /// </summary>
        public bool UpdateNote(Note note, SQLiteDatabase inDB = null)
        {
            if (note.Id == 0)
            {
                throw new Exception("file has no ID, therefore should be inserted first");
            }
            SQLiteDatabase dbModify = inDB == null ? new SQLiteDatabase(ConnStr) : inDB;

            Dictionary<string, string> modifyDictionary = new Dictionary<string, string>();
            modifyDictionary.Add("NOTE", note.Text);
            try
            {
                if (dbModify.Update("NOTE", modifyDictionary, String.Format("{0}.{1} = {2}", "NOTE", "NOTE_ID", note.Id)))
                {
                    dbModify.Delete("NOTE_TAG", String.Format("{0}.{1} = {2}", "NOTE_TAG", "NOTE_ID", note.Id));
                    foreach (var tag in note.Tags)
                    {
                        CreateTagIfNotExist(tag, dbModify);
                        NewNoteTag(note.Id, tag.Id, dbModify);
                    }
                    
                }
                else
                    return false;

            }
            catch (System.Exception)
            {
                throw;
            }
            return true;
        }

        /// <summary>
        /// Deletes the NOTE row, then removes a NOTE_TAG row for each tag in note.Tags, so only
        /// links to tags in that list are removed. It returns true unless an exception is thrown.
        /// </summary>
        public bool DeleteNote(Note note)
        {
            try
            {
                SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);
                dbModify.Delete("NOTE", String.Format("{0}.{1} = {2}", "NOTE", "NOTE_ID", note.Id));
                if(note.Tags.Count>0)
                {
                    foreach (var tag in note.Tags)
                    {
                        DeleteNoteTags(note.Id, tag.Id);
                    }
                }
              }
            catch (System.Exception)
            {
                throw;
            }
            return true;
         }

        /// <summary>
        /// Removes one link on a new connection. Example: noteId 5 and tagId 2 give the condition
        /// NOTE_TAG.NOTE_ID = 5 AND NOTE_TAG.TAG_ID = 2.
        /// </summary>
        private void DeleteNoteTags(int noteId, int tagId)
        {
            try
            {
                SQLiteDatabase dbModify = new SQLiteDatabase(ConnStr);
                dbModify.Delete("NOTE_TAG", String.Format("{0}.{1} = {2} AND {0}.{3} = {4}", "NOTE_TAG", "NOTE_ID", noteId, "TAG_ID", tagId));
            }
            catch (System.Exception)
            {
                throw;
            }
            return;
        }
    }
}
