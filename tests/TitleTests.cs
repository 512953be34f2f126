/*
 * Tests for the title screen and the song list, driving the game through the GameTest harness.
 * Each test begins a fresh run with Start, then sends text commands through Do (click, frames,
 * select, key, show) and checks the results: the active scene's name, text returned by "show",
 * counts of log lines, saved settings and files written to disk. Several tests check that the
 * Datas object a director holds is the same instance in the next scene, which is how the mode,
 * locale and chosen song pass between scenes.
 */
using System.IO;
using System.Linq;
using AudioManager;
using ChordSequencer;
using KeyboardPlay;
using MultiTheremin;
using MusicSelect;
using Panels;
using RhythmMachine;
using Title;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using Xunit;
using static LocaleManager.LocaleManager;

public class TitleTests : GameTest
{
    /// <summary>A scene change through FadeManager: a second of fade-out, the load, a second of fade-in.</summary>
    private const string Fade = "frames 125";

    private static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// Throws if the scene has no MusicInfo, because FindAnyObjectByType then returns null, so it
    /// should only be read while the song list is loaded.
    /// </summary>
    private static bool BannerShowing => ((Panel)Object.FindAnyObjectByType<MusicInfo.MusicInfo>().Get("mainPanel")).isShowing;

    [Fact]
    public void EachModeButtonOpensItsSceneAndDatasModeArrivesThere()
    {
        // These three modes all open MusicSelectScene and differ only in Datas.mode.
        foreach (var (button, mode) in new[] { ("KeyboardPlayButton", Datas.Mode.KeyboardPlay), ("GuitarPlayButton", Datas.Mode.GuitarPlay), ("RhythmPlayButton", Datas.Mode.RhythmPlay) })
        {
            // Restarting on every pass means each button is clicked from a freshly booted title.
            Start();
            Do($"click {button}", Fade);
            Assert.Equal("MusicSelectScene", Scene);
            Assert.Equal(mode, Object.FindAnyObjectByType<MusicSelectDirector>().datas.mode);
            // The label array is indexed by the enum's integer value, so the test assumes
            // KeyboardPlay, GuitarPlay and RhythmPlay are 0, 1 and 2.
            Assert.Contains("ModeText: " + new[] { "キーボードプレイ", "ギタープレイ", "リズムプレイ" }[(int)mode], Do("show"));
        }

        OpensOwnScene<ChordSequencerDirector>("CodeSequencerButton", "CodeSequencerScene", Datas.Mode.CodeSequencer, d => d.datas);
        OpensOwnScene<MultiThereminDirector>("MultiThereminButton", "MultiThereminScene", Datas.Mode.MultiTheremin, d => d.datas);
        OpensOwnScene<RhythmMachineDirector>("RhythmMachineButton", "RhythmMachineScene", Datas.Mode.RhythmMachine, d => d.datas);
    }

    /// <summary>
    /// For a mode with its own scene, checks the mode stored on the title's Datas and that the new
    /// scene's director, found as T, received that same instance.
    /// </summary>
    private void OpensOwnScene<T>(string button, string scene, Datas.Mode mode, System.Func<T, Datas> datasOf) where T : Object
    {
        Start();
        Do("frames 1");
        var titleDatas = Object.FindAnyObjectByType<TitleDirector>().datas;
        Do($"click {button}", Fade);
        // The mode is read from the title's Datas because the destination director may not exist
        // if the load failed.
        Assert.Equal(mode, titleDatas.mode);
        // Engine.Scenes holds the scenes the harness can build. A missing scene must produce
        // exactly one failed-load log line.
        if (!Engine.Scenes.ContainsKey(scene))
        {
            // The mode's scene is not composed yet: the load was asked for by name.
            Assert.Equal(1, LogCount($"Scene '{scene}' couldn't be loaded"));
            return;
        }
        Assert.Equal(scene, Scene);
        // Same checks reference identity, so a copied Datas would fail.
        Assert.Same(titleDatas, datasOf(Object.FindAnyObjectByType<T>()));
    }

    [Fact]
    public void ASecondModeClickedDuringTheFadeChangesNeitherTheModeNorTheScene()
    {
        Start();
        // The second click lands 20 frames into the fade-out. One decision SE and the GuitarPlay
        // mode show that it was ignored.
        Do("click GuitarPlayButton", "frames 20", "click RhythmMachineButton", Fade);

        Assert.Equal("MusicSelectScene", Scene);
        Assert.Equal(Datas.Mode.GuitarPlay, Object.FindAnyObjectByType<MusicSelectDirector>().datas.mode);
        Assert.Equal(1, LogCount("Audio play SE/PushDesitionButton29"));
    }

    [Fact]
    public void EnglishChosenOnTheTitleIsSavedShownInTheSongListAndStartsTheNextRun()
    {
        Start();
        // Index 1 of the dropdown selects English, which is stored as LocaleNo 1 in Settings.es3.
        var title = Do("frames 1", "select LanguageDropdown 1", "show");
        Assert.Contains("TitleText: A Certain Game", title);
        Assert.Contains("LanguageText: Language", title);
        Assert.Equal(1, ES3.Load<int>("LocaleNo", "Settings.es3"));

        var list = Do("click GuitarPlayButton", Fade, "show");
        Assert.Contains("GameTitleText: A Certain Game", list);
        Assert.Contains("ModeText: Guitar Play", list);
        Assert.Contains("TitleText: Little Waltz<size=-20> (sample) </size>", list);
        Assert.Contains("CopyrightText: Music: development team | Original sample tune", list);
        Assert.DoesNotContain("LanguageText: Language", list);
        Assert.False(Find<GameObject>("LanguagePanel").activeSelf);

        // A new run reads the saved language on its first boot.
        Start();
        var next = Do("frames 1", "show");
        Assert.Contains("TitleText: A Certain Game", next);
        Assert.Contains("Label: English", next);
        Assert.Equal(Locale.En, Object.FindAnyObjectByType<TitleDirector>().datas.locale);
    }

    [Fact]
    public void SongListShowsEverySampleSongStartsTheBgmAndShowsTheBannerForItsViewTime()
    {
        Start();
        var list = Do("click KeyboardPlayButton", Fade, "show");

        Assert.Contains("GameTitleText: とあるゲーム", list);
        Assert.Contains("TitleText: ひだまりステップ<size=-20>（サンプル）</size>\nCopyrightText: 作曲：開発チーム | オリジナルのサンプル曲", list);
        Assert.Contains("TitleText: ちいさなワルツ<size=-20>（サンプル）</size>", list);
        Assert.Contains("TitleText: 夕ぐれのベル<size=-20>（サンプル）</size>", list);
        // MusicItem0 to MusicItem2 exist and MusicItem3 does not, so the list holds exactly three
        // songs.
        Assert.NotNull(Game.Find("MusicItem2"));
        Assert.Null(Game.Find("MusicItem3"));
        // Exactly one BGM play log means entering the list starts the BGM once.
        Assert.Equal(1, LogCount("Audio play BGM/maou_bgm_acoustic41"));
        Assert.True(BGMManager.Instance.IsPlaying());
        Assert.Contains("BannerTitleText: 昼下がりのカフェ\nBannerArtistText: 作曲：森田交一", list);

        // Shown from the scene's first frame (a second into the fade-in): 5 s, then the hide fade.
        Do("frames 200");
        Assert.True(BannerShowing);
        Do("frames 60");
        Assert.DoesNotContain("BannerTitleText", Do("show"));
        // Still one play log after the banner's whole lifetime, so the BGM was not restarted.
        Assert.Equal(1, LogCount("Audio play BGM/maou_bgm_acoustic41"));
    }

    [Fact]
    public void ASongNotMarkedAsASampleIsListedAndOpenedUnderItsPlainTitle()
    {
        // The database is edited before Start so the run reads the changed row. Without the sample
        // flag, the size-tagged suffix is dropped from the title.
        ChangeStreamingDb("SampleMusicInfos.sqlite", "update info set is_sample = 0 where id = 3");
        Start();
        Assert.Contains("TitleText: 夕ぐれのベル\nCopyrightText", Do("click KeyboardPlayButton", Fade, "show"));
        // MusicItem2 is the third row, the one with id 3 that was edited above.
        Do("click MusicItem2", Fade);
        Assert.Contains("TitleText: 夕ぐれのベル\nCopyrightText", Do("show"));
    }

    [Fact]
    public void TappingASongFillsDatasFromItsRowLocksTheListAndOpensTheModesPlayScene()
    {
        Start();
        Do("click KeyboardPlayButton", Fade);
        var select = Object.FindAnyObjectByType<MusicSelectDirector>();

        Do("click MusicItem1");
        // After a tap, the other items are no longer active or interactable, so the list is
        // locked.
        Assert.StartsWith("click: no active, interactable button named MusicItem0", Do("click MusicItem0"));
        var info = select.datas.musicInfo;
        // MusicItem1, the second item, maps to the row with id 2.
        Assert.Equal((2, "02_little_waltz", "02_little_waltz.mid", "G", "Major", 96f), (info.id, info.name, info.fileName, info.key, info.scaleName, info.bpm));
        Assert.Equal((1, 3, 4, 2, true), (info.melodyCh, info.timeSignatureNumerator, info.timeSignatureDenominator, info.chordCh, info.isSample));
        Assert.Equal("ちいさなワルツ<size=-20>（サンプル）</size>", info.title);
        Assert.Equal("作曲：開発チーム\nオリジナルのサンプル曲", info.copyright);

        // The fade continues from the tap, and the BGM has stopped by the time the play scene is
        // loaded.
        Do(Fade);
        Assert.False(BGMManager.Instance.IsPlaying());
        Assert.Equal("KeyboardPlayScene", Scene);
        Assert.Same(select.datas, Object.FindAnyObjectByType<KeyboardPlayDirector>().datas);
        Assert.Contains("TitleText: ちいさなワルツ<size=-20>（サンプル）</size>", Do("show"));
    }

    [Fact]
    public void ReturnFromTheSongListGoesBackToTheTitleWithTheSameDatasAndKeepsTheBgm()
    {
        Start();
        Do("click RhythmPlayButton", Fade);
        var datas = Object.FindAnyObjectByType<MusicSelectDirector>().datas;

        // The return button needs a confirmation. 62 frames pass before Yes is clicked.
        Do("click Return/StartButton", "frames 62", "click Return/YesButton", Fade);
        Assert.Equal("TitleScene", Scene);
        Assert.Same(datas, Object.FindAnyObjectByType<TitleDirector>().datas);
        // Returning keeps the previous mode until a new mode button sets it.
        Assert.Equal(Datas.Mode.RhythmPlay, datas.mode);
        Assert.True(Find<GameObject>("LanguagePanel").activeSelf);

        // Back in the list the BGM is still playing: it is not started again, nor the banner shown.
        Do("frames 1", "click KeyboardPlayButton", Fade);
        Assert.Equal(Datas.Mode.KeyboardPlay, Object.FindAnyObjectByType<MusicSelectDirector>().datas.mode);
        Assert.Equal(1, LogCount("Audio play BGM/maou_bgm_acoustic41"));
        Assert.False(BannerShowing);
    }

    [Fact]
    public void ShiftPOnTheTitleWritesATitleScenePng()
    {
        Start();
        Do("frames 1", "key shift P", "frames 2");
        // Single fails unless exactly one screenshot line was logged. The path is the text after
        // the prefix.
        var file = Log.Single(l => l.StartsWith("Screenshot ")).Substring("Screenshot ".Length);
        try
        {
            Assert.Equal(Path.GetFullPath(Path.Combine(Application.dataPath, "..", "MY_DATA", "Screenshots")), Path.GetDirectoryName(file));
            // The name is the scene name plus 14 digits.
            Assert.Matches(@"^TitleScene_\d{14}\.png$", Path.GetFileName(file));
            Assert.True(File.Exists(file));
        }
        finally { File.Delete(file); }
    }
}
