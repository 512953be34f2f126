using FM;
using LocaleManager;
using MusicSelect;
using Panels;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The song list of the play modes: the game's title and the chosen mode above, a button a
    /// song of the DB (MusicItem0, MusicItem1 ...), and the banner of the BGM. The return event
    /// goes back to the title; the screenshot event takes a screenshot.
    /// </summary>
    public static void MusicSelectScene()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");

        var titleText = Compose.Text("GameTitleText", canvas.transform, "", 0, 450, 1000, 100);
        var modeText = Compose.Text("ModeText", canvas.transform, "", 0, 360, 800, 60);
        var locales = new GameObject("Locales").AddComponent<Locales>()
            .Set("titleText", titleText)
            .Set("modeText", modeText);

        var sceneLoader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
        var musicDBManager = new GameObject("MusicDBManager").AddComponent<MusicDBManager>();

        // The list: items are copies of the inactive template, placed from the top of the content.
        var list = Compose.UI("MusicList", canvas.transform, 0, -120, 1200, 760);
        list.AddComponent<CanvasGroup>();
        var recycler = list.AddComponent<MusicListRecyclerView>();
        var content = (RectTransform)Compose.UI("Content", list.transform, 0, 0, 1200, 760).transform;
        var template = Compose.Button("MusicItemTemplate", list.transform, 0, 300, 1100, 140);
        Compose.Text("TitleText", template.transform, "", 0, 25, 1050, 70);
        Compose.Text("CopyrightText", template.transform, "", 0, -40, 1050, 50);
        Compose.DwellSlider(template);
        template.gameObject.SetActive(false);

        // The banner of the music playing, placed hidden; InOut shows it.
        var musicInfo = Compose.UI("MusicInfo", canvas.transform, 0, -480, 1200, 120).AddComponent<MusicInfo.MusicInfo>();
        var mainPanel = Compose.Image("MainPanel", musicInfo.transform, 0, 0, 1200, 120).gameObject;
        mainPanel.AddComponent<CanvasGroup>();
        var panel = mainPanel.AddComponent<Panel>();
        mainPanel.SetActive(false);
        var bannerTitle = Compose.Text("BannerTitleText", mainPanel.transform, "", 0, 20, 1100, 60);
        var bannerArtist = Compose.Text("BannerArtistText", mainPanel.transform, "", 0, -35, 1100, 40);
        musicInfo.Set("mainPanel", panel).Set("titleText", bannerTitle).Set("artistText", bannerArtist);

        var director = new GameObject("MusicSelectDirector").AddComponent<MusicSelectDirector>()
            .Set("musicListRecyclerView", recycler)
            .Set("musicInfo", musicInfo)
            .Set("musicDBManager", musicDBManager)
            .Set("locales", locales)
            .Set("sceneLoader", sceneLoader);
        director.gameObject.Listen(Compose.Event("ReturnTo"), director.OnReturnTo);
        director.gameObject.Listen(Compose.Event("Screenshot"), director.OnScreenshoted);

        recycler
            .Set("musicSelectDirector", director)
            .Set("itemTemplate", template)
            .Set("content", content);
    }
}
