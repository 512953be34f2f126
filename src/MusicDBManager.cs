/*
 * Reads and writes music metadata in the SQLite table "info" through sqlite-net. Info describes
 * one row. SelectInfo reads every row and turns them into MusicInfos, which holds one array per
 * column. SetDataSource has to run before Open, and Open before any query, because each method
 * uses the single connection that Open creates. GetMusicInfos runs that whole sequence on a given
 * path, closes the connection, and then turns the literal "\n" sequences in the display text into
 * real line breaks.
 */
using System.Collections.Generic;
using UnityEngine;
using SQLite;
using System.Linq;

public class MusicDBManager : MonoBehaviour
{
    /// <summary>
    /// TableAttribute and Column link this class and its properties to the SQLite table and column
    /// names. The property names themselves are not used in SQL.
    /// </summary>
    [TableAttribute("info")]
    public class Info
    {
        /// <summary>
        /// Id is the auto-increment primary key. Update and Delete use it to find a row.
        /// </summary>
        [PrimaryKey, AutoIncrement, Column("id"), NotNull]
        public int Id { get; set; }
        [Column("name"), NotNull]
        public string Name { get; set; }
        [Column("jp_title"), NotNull]
        public string JpTitle { get; set; }
        [Column("jp_copyright"), NotNull]
        public string JpCopyright { get; set; }
        [Column("en_title"), NotNull]
        public string EnTitle { get; set; }
        [Column("en_copyright"), NotNull]
        public string EnCopyright { get; set; }
        [Column("key"), NotNull]
        public string Key { get; set; }
        [Column("scale_name"), NotNull]
        public string ScaleName { get; set; }
        [Column("bpm"), NotNull]
        public float BPM { get; set; }
        [Column("file_name"), NotNull]
        public string FileName { get; set; }
        [Column("melody_ch"), NotNull]
        public int MelodyCh { get; set; }
        [Column("time_signature_numerator"), NotNull]
        public int TimeSignatureNumerator { get; set; }
        [Column("time_signature_denominator"), NotNull]
        public int TimeSignatureDenominator { get; set; }
        [Column("chord_ch"), NotNull]
        public int ChordCh { get; set; }
        [Column("is_sample"), NotNull]
        public bool IsSample { get; set; }
    }

    /// <summary>
    /// These arrays run in parallel: the element at index i of each array comes from the same row.
    /// </summary>
    public struct MusicInfos
    {
        public int[] ids;
        public string[] names;
        public string[] jpTitles;
        public string[] jpCopyrights;
        public string[] enTitles;
        public string[] enCopyrights;
        public string[] keys;
        public string[] scaleNames;
        public float[] bpms;
        public string[] fileNames;
        public int[] melodyChs;
        public int[] timeSignatureNumerators;
        public int[] timeSignatureDenominator;
        public int[] chordChs;
        public bool[] isSamples;
    }

    private string _dataSource;

    /// <summary>
    /// Only Open creates this connection, so every other method that uses it depends on Open having
    /// run first.
    /// </summary>
    private SQLiteConnection _conn;

    public void SetDataSource(string dataSource)
    {
        this._dataSource = dataSource;
    }

    public void Open()
    {
        // Create makes the database file if it does not exist, and FullMutex serialises access to
        // the connection. The final true is sqlite-net's storeDateTimeAsTicks setting.
        this._conn = new SQLiteConnection(this._dataSource, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, true);
    }

    public void Close()
    {
        this._conn.Close();
    }

    public void CreateTable()
    {
        // Creates the table from Info's mapping if it is not there yet.
        this._conn.CreateTable<Info>();
    }

    public void InsertInfo(Info info)
    {
        // Because of AutoIncrement, the database assigns the new row's id.
        this._conn.Insert(info);
    }

    public void UpdateInfo(Info info)
    {
        // The row to change is found by info.Id, and all other columns are overwritten.
        this._conn.Update(info);
    }

    public MusicInfos SelectInfo()
    {
        // The query has no ORDER BY, so rows come back in whatever order SQLite returns them.
        List<Info> infos = this._conn.Table<Info>().ToList();

        MusicInfos result = new MusicInfos();
        List<int> ids = new List<int>();
        List<string> names = new List<string>();
        List<string> jpTitles = new List<string>();
        List<string> jpCopyrights = new List<string>();
        List<string> enTitles = new List<string>();
        List<string> enCopyrights = new List<string>();
        List<string> keys = new List<string>();
        List<string> scaleNames = new List<string>();
        List<float> bpms = new List<float>();
        List<string> fileNames = new List<string>();
        List<int> melodyChs = new List<int>();
        List<int> timeSignatureNumerators = new List<int>();
        List<int> timeSignatureDenominators = new List<int>();
        List<int> chordChs = new List<int>();
        List<bool> isSamples = new List<bool>();
        // Each row adds one entry to every list, which keeps the arrays aligned. An empty table
        // gives empty arrays, not null ones.
        foreach (Info info in infos)
        {
            ids.Add(info.Id);
            names.Add(info.Name);
            jpTitles.Add(info.JpTitle);
            jpCopyrights.Add(info.JpCopyright);
            enTitles.Add(info.EnTitle);
            enCopyrights.Add(info.EnCopyright);
            keys.Add(info.Key);
            scaleNames.Add(info.ScaleName);
            bpms.Add(info.BPM);
            fileNames.Add(info.FileName);
            melodyChs.Add(info.MelodyCh);
            timeSignatureNumerators.Add(info.TimeSignatureNumerator);
            timeSignatureDenominators.Add(info.TimeSignatureDenominator);
            chordChs.Add(info.ChordCh);
            isSamples.Add(info.IsSample);
        }
        result.ids = ids.ToArray();
        result.names = names.ToArray();
        result.jpTitles = jpTitles.ToArray();
        result.jpCopyrights = jpCopyrights.ToArray();
        result.enTitles = enTitles.ToArray();
        result.enCopyrights = enCopyrights.ToArray();
        result.keys = keys.ToArray();
        result.scaleNames = scaleNames.ToArray();
        result.bpms = bpms.ToArray();
        result.fileNames = fileNames.ToArray();
        result.melodyChs = melodyChs.ToArray();
        result.timeSignatureNumerators = timeSignatureNumerators.ToArray();
        result.timeSignatureDenominator = timeSignatureDenominators.ToArray();
        result.chordChs = chordChs.ToArray();
        result.isSamples = isSamples.ToArray();
        return result;
    }

    public void DeleteInfo(string id)
    {
        // Deletes the row whose primary key equals the value passed in.
        this._conn.Delete<Info>(id);
    }

    public MusicInfos GetMusicInfos(string dataPath)
    {
        // This replaces any data source set earlier with the given path.
        this.SetDataSource(dataPath);

        this.Open();
        MusicInfos musicInfos;
        try
        {
            musicInfos = this.SelectInfo();
        }
        finally
        {
            // The finally block closes the connection even if the select throws, so no connection
            // is left open.
            this.Close();
        }

        musicInfos.jpTitles = musicInfos.jpTitles.Select(jpt => jpt.Replace("\\n", "\n")).ToArray();
        musicInfos.enTitles = musicInfos.enTitles.Select(ent => ent.Replace("\\n", "\n")).ToArray();
        musicInfos.jpCopyrights = musicInfos.jpCopyrights.Select(jcpr => jcpr.Replace("\\n", "\n")).ToArray();
        musicInfos.enCopyrights = musicInfos.enCopyrights.Select(ecpr => ecpr.Replace("\\n", "\n")).ToArray();
        musicInfos.scaleNames = musicInfos.scaleNames.Select(sn => sn.Replace("\\n", "\n")).ToArray();

        return musicInfos;
    }
}
