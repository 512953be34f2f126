using UnityEngine;

public static partial class SceneCompositions
{
    /// <summary>
    /// Where the app-info URLs point without --server: a closed port on this machine, so the
    /// connectivity test fails at once and the offline notice shows. The app's own URLs stay in
    /// the code only; nothing leaves the machine.
    /// </summary>
    private const string NoServerUrl = "http://127.0.0.1:9";

    /// <summary>
    /// App info and version check: AppInfoManager with its about texts (version and build), the
    /// update caution panel (current and new versions, OK button, the rising arrow) and the
    /// offline notice, started once by its director (the root is kept, so once a run).
    /// </summary>
    static partial void ComposeAppInfo(Transform root, Transform canvas)
    {
        var appInfoManager = AppInfoModule(root);
        appInfoManager.gameObject.AddComponent<AppInfoManager.DemoDirector>().Set("appInfoManager", appInfoManager);
    }

    /// <summary>The app-info module's demo: the module alone, and its director calling Init.</summary>
    public static void AppInfoManagerDemo()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var appInfoManager = AppInfoModule(null);
        new GameObject("DemoDirector").AddComponent<AppInfoManager.DemoDirector>().Set("appInfoManager", appInfoManager);
    }

    /// <summary>The AppInfoManager object with its canvas, its URLs pointed at the --server option.</summary>
    private static AppInfoManager.AppInfoManager AppInfoModule(Transform parent)
    {
        var module = new GameObject("AppInfoManager");
        if (parent != null) module.transform.SetParent(parent, false);
        SESource(module);
        var manager = module.AddComponent<AppInfoManager.AppInfoManager>();
        string server = Game.ServerUrl != null ? Game.ServerUrl.TrimEnd('/') : NoServerUrl;
        manager.serverURL = server;
        manager.connectivityTestURL = server + "/generate_204";
        manager.appName = "Program";

        var appCanvas = Compose.Canvas("AppInfoCanvas", 160, module.transform).transform;

        // The about texts, in the screen's lower right corner.
        var about = Compose.UI("AboutPanel", appCanvas, 760, -490, 400, 100);
        var versionNoText = Compose.Text("VersionNoText", about.transform, "", 0, 20, 400, 40);
        var buildNoText = Compose.Text("BuildNoText", about.transform, "", 0, -20, 400, 40);

        var offlineNoticeText = Compose.Text("OfflineNoticeText", appCanvas,
            "オフライン: バージョン情報を確認できません", -660, -490, 600, 60);

        // The update caution panel: shown when the server knows a later build.
        var panel = Compose.Image("UpdateCautionPanel", appCanvas, 0, 0, 1200, 600);
        Compose.Text("CautionText", panel.transform, "新しいバージョンがあります。アップデートしてください。", 0, 200, 1100, 80);
        var curVerText = Compose.Text("CurVerText", panel.transform, "", 0, 60, 1100, 60);
        var newVerText = Compose.Text("NewVerText", panel.transform, "", 0, -20, 1100, 60);
        var arrowImage = Compose.Image("ArrowImage", panel.transform, 450, -200, 80, 120);
        Compose.Button("OKButton", panel.transform, manager.OnButtonClicked, 0, -200, 200, 70, "OK");

        manager.Set("updateCautionPanel", panel.gameObject)
            .Set("arrowImage", arrowImage.gameObject)
            .Set("versionNoText", versionNoText)
            .Set("buildNoText", buildNoText)
            .Set("curVerText", curVerText)
            .Set("newVerText", newVerText)
            .Set("audioClip", Clip(AudioManager.SEPath.PUSH_DESITION_BUTTON29))
            .Set("offlineNoticeText", offlineNoticeText);
        return manager;
    }
}
