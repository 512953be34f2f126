/*
 * Reads and writes pattern metadata in the SQLite table "info" through sqlite-net, in the same way
 * as the music database manager. Info describes one row. SelectInfo turns all rows into
 * PatternInfos, which holds one array per column. SetDataSource, then Open, then queries, then
 * Close is the required order, because every method shares the connection that Open creates.
 * GetPatternInfos runs that sequence on a given path and converts the literal "\n" sequences in
 * the Japanese and English names into line breaks.
 */
using System.Collections.Generic;
using UnityEngine;
using SQLite;
using System.Linq;

public class PatternDBManager : MonoBehaviour
{
    /// <summary>
    /// The table name and column names come from these attributes, not from the C# identifiers.
    /// </summary>
    [TableAttribute("info")]
    public class Info
    {
        /// <summary>
        /// Auto-increment primary key. Update and Delete use it to find a row.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("id"), NotNull]
        public int Id { get; set; }
        [Column("genre"), NotNull]
        public string Genre { get; set; }
        [Column("type"), NotNull]
        public string Type { get; set; }
        [Column("file_name"), NotNull]
        public string FileName { get; set; }
        [Column("jp_name"), NotNull]
        public string JpName { get; set; }
        [Column("en_name"), NotNull]
        public string EnName { get; set; }
        [Column("init_bpm"), NotNull]
        public float InitBPM { get; set; }
        /// <summary>
        /// The pad_0 to pad_7 columns are eight separate integer columns, and each one becomes its
        /// own array in PatternInfos.
        /// </summary>
        [Column("pad_0"), NotNull]
        public int Pad0 { get; set; }  
        [Column("pad_1"), NotNull]
        public int Pad1 { get; set; }
        [Column("pad_2"), NotNull]
        public int Pad2 { get; set; }   
        [Column("pad_3"), NotNull]
        public int Pad3 { get; set; }
        [Column("pad_4"), NotNull]
        public int Pad4 { get; set; }  
        [Column("pad_5"), NotNull]
        public int Pad5 { get; set; }
        [Column("pad_6"), NotNull]
        public int Pad6 { get; set; }
        [Column("pad_7"), NotNull]
        public int Pad7 { get; set; }
    }

    /// <summary>
    /// Parallel arrays: index i in every array describes the same row.
    /// </summary>
    public struct PatternInfos
    {
        public int[] ids;
        public string[] genres;
        public string[] types;
        public string[] fileNames;
        public string[] jpNames;
        public string[] enNames;
        public float[] initBPMs;
        public int[] pad0s;
        public int[] pad1s;
        public int[] pad2s;
        public int[] pad3s;
        public int[] pad4s;
        public int[] pad5s;
        public int[] pad6s;
        public int[] pad7s;
    }

    private string _dataSource;

    private SQLiteConnection _conn;

    public void SetDataSource(string dataSource)
    {
        this._dataSource = dataSource;
    }

    public void Open()
    {
        // Create makes the file if it is missing, and FullMutex serialises access. Other methods
        // need this connection, so Open must run first.
        this._conn = new SQLiteConnection(this._dataSource, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true);
    }

    public void Close()
    {
        this._conn.Close();
    }

    public void CreateTable()
    {
        this._conn.CreateTable<Info>();
    }

    public void InsertInfo(Info info)
    {
        this._conn.Insert(info);
    }

    public void UpdateInfo(Info info)
    {
        // Finds the row by info.Id and overwrites its other columns.
        this._conn.Update(info);
    }

    public PatternInfos SelectInfo()
    {
        // Reads every row without an ORDER BY, so the order depends on SQLite.
        List<Info> infos = this._conn.Table<Info>().ToList();

        PatternInfos result = new PatternInfos();
        List<int> ids = new List<int>();
        List<string> genres = new List<string>();
        List<string> types = new List<string>();
        List<string> fileNames = new List<string>();
        List<string> jpNames = new List<string>();
        List<string> enNames = new List<string>();
        List<float> initBPMs = new List<float>();
        List<int> pad0s = new List<int>();
        List<int> pad1s = new List<int>();
        List<int> pad2s = new List<int>();
        List<int> pad3s = new List<int>();
        List<int> pad4s = new List<int>();
        List<int> pad5s = new List<int>();
        List<int> pad6s = new List<int>();
        List<int> pad7s = new List<int>();
        // Adding one value to each list per row keeps all fifteen arrays the same length. An empty
        // table gives empty arrays.
        foreach (Info info in infos)
        {
            ids.Add(info.Id);
            genres.Add(info.Genre);
            types.Add(info.Type);
            fileNames.Add(info.FileName);
            jpNames.Add(info.JpName);
            enNames.Add(info.EnName);
            initBPMs.Add(info.InitBPM);
            pad0s.Add(info.Pad0);
            pad1s.Add(info.Pad1);
            pad2s.Add(info.Pad2);
            pad3s.Add(info.Pad3);
            pad4s.Add(info.Pad4);
            pad5s.Add(info.Pad5);
            pad6s.Add(info.Pad6);
            pad7s.Add(info.Pad7);
        }
        result.ids = ids.ToArray();
        result.genres = genres.ToArray();
        result.types = types.ToArray();
        result.fileNames = fileNames.ToArray();
        result.jpNames = jpNames.ToArray();
        result.enNames = enNames.ToArray();
        result.initBPMs = initBPMs.ToArray();
        result.pad0s = pad0s.ToArray();
        result.pad1s = pad1s.ToArray();
        result.pad2s = pad2s.ToArray();
        result.pad3s = pad3s.ToArray();
        result.pad4s = pad4s.ToArray();
        result.pad5s = pad5s.ToArray();
        result.pad6s = pad6s.ToArray();
        result.pad7s = pad7s.ToArray();
        return result;
    }

    public void DeleteInfo(string id)
    {
        // Deletes by primary key value.
        this._conn.Delete<Info>(id);
    }

    public PatternInfos GetPatternInfos(string dataPath)
    {
        // Overrides any data source set before.
        this.SetDataSource(dataPath);

        this.Open();
        PatternInfos patternInfos;
        try
        {
            patternInfos = this.SelectInfo();
        }
        finally
        {
            // Closes the connection even if the select throws.
            this.Close();
        }

        // Only the two name arrays are converted. For example, a stored "Bossa\\nNova" becomes
        // "Bossa" and "Nova" on two lines. Genre, type and file name are left as stored.
        patternInfos.jpNames = patternInfos.jpNames.Select(jpt => jpt.Replace("\\n", "\n")).ToArray();
        patternInfos.enNames = patternInfos.enNames.Select(ent => ent.Replace("\\n", "\n")).ToArray();

        return patternInfos;
    }
}
