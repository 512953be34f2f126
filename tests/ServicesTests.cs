/*
 * Tests the game's shared services through the GameTest harness. Each test calls Start, sometimes
 * with a scene name, drives frames, clicks and keys through Do, and then checks scene objects, the
 * log and the audio calls. The tests cover the key transpose event, the timed song banner, scene
 * fades, sound effect and music playback, saved settings and their defaults, and panel hide
 * timing. Frame counts assume 60 frames a second, so 60 frames is one second of game time.
 */
using System.Collections.Generic;
using AudioManager;
using Panels;
using ScriptableEvent;
using TMPro;
using UnityEngine;
using UnityEngine.Internal;
using UnityEngine.SceneManagement;
using Xunit;

public class ServicesTests : GameTest
{
    [Fact]
    public void TransposeKeyUpRaisesTheNewKeyToEveryHandlerInOrder()
    {
        Start();
        // A Transpose as its scenes place it: two key panels, two value texts, the key event.
        var holder = Compose.Canvas("TransposeCanvas");
        // The Transpose is built by hand on a new canvas, so every reference it uses is set
        // through the harness's Set below.
        var transpose = holder.AddComponent<Transpose>();
        var keyChange = Compose.Event<GameEventWithInt>("KeyChange");
        var got = new List<string>();
        // Two listeners are added in order, so the recorded list shows that every handler gets the
        // value and that they run in registration order.
        holder.Listen(keyChange, v => got.Add($"a{v}"));
        holder.Listen(keyChange, v => got.Add($"b{v}"));
        var keyText = Compose.Text("KeyValueText", holder.transform);
        var octaveText = Compose.Text("OctaveValueText", holder.transform);
        transpose.Set("keys", new[] { Compose.UI("KeyPanel", holder.transform), Compose.UI("OctavePanel", holder.transform) })
            .Set("keyValueTexts", new[] { keyText, octaveText })
            .Set("keyChange", keyChange);
        Compose.Button("KeyUpButton", holder.transform, transpose.OnButtonClicked);
        // With octave shift off, one up step moves a semitone: the event carries 61, one above 60,
        // and the key text reads C#4.
        transpose.SetIsOctaveShift(false);

        Do("click KeyUpButton");

        Assert.Equal(new[] { "a61", "b61" }, got);
        Assert.Equal("C#4", keyText.text);
        // The click also plays the click sound effect, exactly once.
        Assert.Equal(1, LogCount("Audio play SE/Cutter(Click)"));
    }

    [Fact]
    public void MusicInfoBannerShowsTheTitleThenHidesAfterViewTime()
    {
        Start("MusicInfoDemo");

        // One frame in, the title is shown; 281 frames, about 4.7 s, is still inside the view
        // time, so the artist line remains.
        Assert.Contains("TitleText: いつか見上げてた遠い空", Do("frames 1", "show"));
        Assert.Contains("ArtistText: 作詞・作曲：たろう～", Do("frames 280", "show"));
        // viewTime 5 s, then the quarter-second hide fade.
        var after = Do("frames 40", "show");
        // 321 frames is about 5.35 s, past the 5 s view time plus the 0.25 s fade, so the texts
        // are gone and the panel reports itself hidden.
        Assert.DoesNotContain("TitleText", after);
        Assert.False(Find<Panel>("MainPanel").isShowing);
    }

    [Fact]
    public void FadeLoadSceneKeepsTheSceneDuringTheFadeOutThenNamesTheNewOne()
    {
        Start();
        // The fade cover is the FadeManager's own CanvasGroup; its alpha and raycast blocking show
        // how far the fade has got.
        var cover = Find<CanvasGroup>("FadeManager");

        FadeManager.Instance.LoadScene("MusicSelectScene", 1f);
        // 50 frames is about 0.83 s into the 1 s fade out: the old scene is still active, and the
        // cover is mostly opaque and blocks input.
        Do("frames 50");
        Assert.Equal("TitleScene", SceneManager.GetActiveScene().name);
        Assert.InRange(cover.alpha, 0.7f, 1f);
        Assert.True(cover.blocksRaycasts);

        // At 65 frames, just past the 1 s fade out, the new scene has loaded.
        Do("frames 15");
        Assert.Equal("MusicSelectScene", SceneManager.GetActiveScene().name);
        // 70 more frames, over a second, finish the fade back in: the cover is transparent and no
        // longer blocks input.
        Do("frames 70");
        Assert.Equal(0f, cover.alpha);
        Assert.False(cover.blocksRaycasts);
    }

    [Fact]
    public void SecondLoadSceneDuringAFadeIsIgnoredButOneAfterItRuns()
    {
        Start();
        var loaded = new List<string>();
        // Records every scene load by name, so an ignored request shows as a missing entry.
        SceneManager.sceneLoaded += (s, _) => loaded.Add(s.name);

        FadeManager.Instance.LoadScene("MusicInfoDemo", 1f);
        Do("frames 10");
        // Sent 10 frames into the first fade, this request is dropped; 130 frames later only the
        // first load appears.
        FadeManager.Instance.LoadScene("TitleScene", 0.1f);
        Do("frames 130");
        Assert.Equal(new[] { "MusicInfoDemo" }, loaded);

        // Once the first fade is done, a new request runs: 10 frames exceeds its 0.1 s fade out,
        // so the second load is recorded.
        FadeManager.Instance.LoadScene("TitleScene", 0.1f);
        Do("frames 10");
        Assert.Equal(new[] { "MusicInfoDemo", "TitleScene" }, loaded);
    }

    [Fact]
    public void SEManagerPlaysTheClipAtItsPath()
    {
        Start();

        SEManager.Instance.Play("SE/Cancel4");

        Assert.Equal(1, LogCount("Audio play SE/Cancel4"));
    }

    [Fact]
    public void BGMFadeOutStopsTheMusicAfterItsDuration()
    {
        Start();
        var bgm = BGMManager.Instance;
        bgm.Play(BGMPath.MAOU_BGM_ACOUSTIC41);
        Assert.Equal(1, LogCount("Audio play BGM/maou_bgm_acoustic41"));

        bgm.FadeOut(1f);
        // 30 frames is half of the 1 s fade, so the music still plays at about half volume; after
        // another 30 frames it has stopped.
        Do("frames 30");
        var source = Find<AudioSource>("BGMManager");
        Assert.True(bgm.IsPlaying());
        Assert.InRange(source.volume, 0.4f, 0.6f);

        Do("frames 30");
        Assert.False(bgm.IsPlaying());
    }

    [Fact]
    public void SavedSettingReadsBackInANewRun()
    {
        Start();
        // Read (and cached) as true: nothing is saved yet.
        Assert.True(DwellSliderVisibility.IsActive);
        // Writes false under the key the setting reads, in the same settings file; the next Start
        // reads this value instead of the cached true.
        ES3.Save("IsDwellSliderActive", false, "Settings.es3");

        Start();

        Assert.False(DwellSliderVisibility.IsActive);
    }

    [Fact]
    public void MissingSettingsFallBackToTheirDefaults()
    {
        // The settings file exists but holds neither key: the sound settings load with a default,
        // the gaze pointer loads without one and falls back when that throws.
        ES3.Save("Other", 1, "Settings.es3");
        Start();

        // Checked to 3 decimals: the BGM slider shows its 0.5 default and the smoothing factor its
        // 0.79 fallback.
        Assert.Equal(0.5f, Find<UnityEngine.UI.Slider>("BGMSlider").value, 3);
        Assert.Equal(0.79f, (float)Find<TobiiGazePointer.TobiiGazePointer>().Get("_filterSmoothingFactor"), 3);
    }

    [Fact]
    public void PanelHiddenDuringItsShowFadeFiresOnlyOnDidHideAndDeactivates()
    {
        Start("MusicInfoDemo");
        Do("frames 1");
        var panel = Find<Panel>("MainPanel");
        var events = new List<string>();
        panel.onDidShow += _ => events.Add("shown");
        panel.onDidHide += _ => events.Add("hidden");
        // Six frames in, the banner's show fade is still running when the hide arrives.
        Do("frames 5");

        // isShowing turns false at once, but the object stays active until the hide fade ends.
        panel.SetVisible(false);
        Assert.False(panel.isShowing);
        Assert.True(panel.gameObject.activeSelf);
        Do("frames 20");

        // The interrupted show never raises onDidShow; only onDidHide fires, and then the object
        // is deactivated at alpha 0.
        Assert.Equal(new[] { "hidden" }, events);
        Assert.False(panel.gameObject.activeSelf);
        Assert.Equal(0f, panel.GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void BannerDelayedHideDiesWithTheSceneItWasShownIn()
    {
        Start("MusicInfoDemo");
        Do("frames 1");
        var panel = Find<Panel>("MainPanel");
        var hidden = 0;
        panel.onDidHide += _ => hidden++;

        // A direct scene load, with no fade, replaces the banner's scene before its delayed hide
        // is due.
        SceneManager.LoadScene("TitleScene");
        // 320 frames passes the 5.25 s at which the hide would have run; no hide fires and no log
        // line mentions DOTween.
        Do("frames 320");

        Assert.Equal(0, hidden);
        Assert.Equal(0, LogCount("DOTween"));
    }
}
