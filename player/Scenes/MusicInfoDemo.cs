using Panels;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The song banner's demo: DemoDirector fills the banner with a title and a credit line and
    /// shows it; it hides itself after viewTime seconds.
    /// </summary>
    public static void MusicInfoDemo()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");

        var musicInfo = Compose.UI("MusicInfo", canvas.transform, 0, 400, 1200, 160).AddComponent<MusicInfo.MusicInfo>();
        // The banner's panel is placed hidden; InOut shows it.
        var mainPanel = Compose.Image("MainPanel", musicInfo.transform, 0, 0, 1200, 160).gameObject;
        mainPanel.AddComponent<CanvasGroup>();
        var panel = mainPanel.AddComponent<Panel>();
        mainPanel.SetActive(false);
        var titleText = Compose.Text("TitleText", mainPanel.transform, "", 0, 25, 1100, 70);
        var artistText = Compose.Text("ArtistText", mainPanel.transform, "", 0, -45, 1100, 40);
        musicInfo.Set("mainPanel", panel).Set("titleText", titleText).Set("artistText", artistText);

        new GameObject("DemoDirector").AddComponent<MusicInfo.DemoDirector>().Set("musicInfo", musicInfo);
    }
}
