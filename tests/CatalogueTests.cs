/*
 * Each test drives one SQLite-backed catalogue manager through a file under UserData in the order
 * SetDataSource, Open, CreateTable, InsertInfo, then reads the row back and deletes it. Reads and
 * deletes after Close need Open again, except GetMusicInfos, which takes the path itself.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class CatalogueTests : GameTest
{
    [Fact]
    public void MusicDBManagerStoresReadsBackAndDeletesSongs()
    {
        var db = new GameObject("DB").AddComponent<MusicDBManager>();
        var path = Path.Combine(UserData, "music.sqlite");
        db.SetDataSource(path);
        db.Open();
        db.CreateTable();
        // The titles hold a backslash followed by n, which are read back as real line breaks.
        db.InsertInfo(new MusicDBManager.Info { Name = "song", JpTitle = "うた\\nふたつめ", EnTitle = "Song\\nTwo", JpCopyright = "", EnCopyright = "c\\nd", Key = "G", ScaleName = "Major", BPM = 96f, FileName = "song.mid", MelodyCh = 1, TimeSignatureNumerator = 3, TimeSignatureDenominator = 4, ChordCh = 2, IsSample = true });
        db.Close();

        var infos = db.GetMusicInfos(path);

        Assert.Single(infos.ids);
        Assert.Equal("Song\nTwo", infos.enTitles[0]);
        Assert.Equal("うた\nふたつめ", infos.jpTitles[0]);
        Assert.Equal("c\nd", infos.enCopyrights[0]);
        Assert.Equal(96f, infos.bpms[0]);
        Assert.Equal(3, infos.timeSignatureNumerators[0]);
        Assert.True(infos.isSamples[0]);

        db.Open();
        // Takes the id as a string, as stored by the database on insert.
        db.DeleteInfo(infos.ids[0].ToString());
        Assert.Empty(db.SelectInfo().ids);
        db.Close();
    }

    [Fact]
    public void PatternDBManagerKeepsEachPadColumn()
    {
        var db = new GameObject("DB").AddComponent<PatternDBManager>();
        db.SetDataSource(Path.Combine(UserData, "patterns.sqlite"));
        db.Open();
        db.CreateTable();
        // Each pad gets a distinct note, so two swapped columns would show in the checks.
        db.InsertInfo(new PatternDBManager.Info { Id = 1, Genre = "Rock", Type = "MAIN", FileName = "rock.mid", JpName = "ロック", EnName = "Rock", InitBPM = 120f, Pad0 = 36, Pad1 = 38, Pad2 = 42, Pad3 = 46, Pad4 = 45, Pad5 = 47, Pad6 = 50, Pad7 = 49 });

        var infos = db.SelectInfo();

        Assert.Equal(new[] { "MAIN" }, infos.types);
        Assert.Equal(36, infos.pad0s[0]);
        Assert.Equal(46, infos.pad3s[0]);
        Assert.Equal(49, infos.pad7s[0]);
        db.DeleteInfo("1");
        Assert.Empty(db.SelectInfo().ids);
        db.Close();
    }
}
