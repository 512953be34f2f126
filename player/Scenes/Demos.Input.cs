using System.Collections.Generic;
using AudioManager;
using ScriptableEvent;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The bar slider's demo: a button with a BarSlider over it; resting the pointer on the slider
    /// for its dwell time clicks the button, and DemoDirector logs "Dwell Button Pushed.".
    /// </summary>
    public static void BarSliderDemo()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");
        var director = new GameObject("DemoDirector").AddComponent<BarSlider.DemoDirector>();

        var button = Compose.Button("DwellButton", canvas.transform, 0, 0, 400, 160, "Dwell");
        button.onClick.AddListener(() => director.OnButtonClicked(button));
        // The slider object lies over the button, so pointing at the button points at it.
        var slider = Compose.UI("BarSlider", button.transform, 0, 0, 400, 160);
        slider.AddComponent<Image>().color = Color.clear;
        slider.AddComponent<BarSlider.BarSlider>();
        var bar = Compose.Slider("Slider", slider.transform, 0, 1, 0, 0, -60, 380, 20);
        bar.interactable = false;
        bar.targetGraphic.raycastTarget = false;
    }

    /// <summary>
    /// The circle slider's demo: a button with a CircleSlider over it whose round fill grows while
    /// the pointer rests on it; at the dwell time it clicks the button.
    /// </summary>
    public static void CircleSliderDemo()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        var canvas = Compose.Canvas("Canvas");
        var director = new GameObject("DemoDirector").AddComponent<CircleSlider.DemoDirector>();

        // The button's slider is the one every pressed button of the scenes carries.
        Compose.Button("DwellButton", canvas.transform, director.OnButtonClicked, 0, 0, 240, 240, "Dwell");
    }

    /// <summary>
    /// The name entry's demo: OpenButton opens the name panel with a default name and the names
    /// taken; OK hands a free name to DemoDirector.OnFileNameChanged through the name-change event.
    /// </summary>
    public static void NameManagerDemo()
    {
        Compose.MainCamera(new Vector3(0, 0, -10));
        Compose.EventSystem();
        new GameObject("SEManager").AddComponent<SEManager>();

        var fileNameChange = Compose.Event<GameEventWithString>("FileNameChange");
        var nameManager = ComposeNameEntry(fileNameChange);
        var canvas = Compose.Canvas("Canvas");
        var director = new GameObject("DemoDirector").AddComponent<NameManager.DemoDirector>();
        director.gameObject.Listen(fileNameChange, director.OnFileNameChanged);

        // A scene button cannot hand Open its list of names, so the demo's button does it here.
        Compose.Button("OpenButton", canvas.transform, 0, -400, 300, 80, "Name")
            .onClick.AddListener(() => nameManager.Open("NewFile", new List<string> { "Song1", "Song2" }));
    }

    /// <summary>
    /// The name entry, for any scene: the name panel on its own canvas and, before it and sorted
    /// above it, the message panel for refusals (so while a message shows, its OKButton is the
    /// one found first). A free name goes to nameChange unless Open is given a submit handler.
    /// </summary>
    public static NameManager.NameManager ComposeNameEntry(GameEventWithString nameChange)
    {
        var messageCanvas = Compose.Canvas("MessageCanvas", 60);
        var messageManager = InputAidNameMessage(messageCanvas.transform);
        var canvas = Compose.Canvas("NameCanvas", 50);
        return InputAidNamePanel(canvas.transform, messageManager, nameChange);
    }

    /// <summary>The message panel the name panel shows its refusals on, under its own canvas (it reads the canvas's scaler).</summary>
    private static NameManager.MessageManager InputAidNameMessage(Transform canvas)
    {
        var manager = Compose.UI("MessageManager", canvas, 0, 0, Screen.width, Screen.height);
        var messageManager = manager.AddComponent<NameManager.MessageManager>();
        var cover = Compose.Image("MessageCoverPanel", manager.transform, 0, 0, Screen.width, Screen.height);
        cover.color = new Color(0, 0, 0, 0.5f);
        cover.gameObject.AddComponent<CanvasGroup>();
        // The panel lies in its cover, so it is hidden (and its OKButton unclickable) with it.
        var panel = Compose.Image("MessagePanel", cover.transform, 0, 0, 800, 400);
        var text = Compose.Text("MessageText", panel.transform, "", 0, 60, 700, 120);
        Compose.Button("OKButton", panel.transform, messageManager.OnButtonClicked, 0, -110, 200, 80, "OK");
        messageManager.Set("coverPanel", cover.gameObject).Set("messagePanel", panel.gameObject).Set("messageText", text)
            .Set("audioClips", new[] { AudioClip.Blank("SE/PushDesitionButton29"), AudioClip.Blank("SE/Cancel4") });
        return messageManager;
    }

    /// <summary>The name entry: a cover and the input panel with its field, OK and cancel.</summary>
    private static NameManager.NameManager InputAidNamePanel(Transform canvas, NameManager.MessageManager messageManager, GameEventWithString nameChange)
    {
        var holder = Compose.UI("NameManager", canvas, 0, 0, Screen.width, Screen.height);
        var nameManager = holder.AddComponent<NameManager.NameManager>();
        var cover = Compose.Image("CoverPanel", holder.transform, 0, 0, Screen.width, Screen.height);
        cover.color = new Color(0, 0, 0, 0.5f);
        cover.gameObject.AddComponent<CanvasGroup>();

        var panelImage = Compose.Image("NameInputPanel", holder.transform, 0, 0, 900, 400);
        var panel = panelImage.gameObject.AddComponent<NameManager.NameInputPanel>();
        Compose.Text("TitleText", panelImage.transform, "Name", 0, 130, 800, 60);
        var field = Compose.InputField("NameInputField", panelImage.transform, 0, 30, 800, 80);
        Compose.Button("OKButton", panelImage.transform, panel.OnButtonClicked, -150, -120, 240, 80, "OK");
        Compose.Button("CancelButton", panelImage.transform, panel.OnButtonClicked, 150, -120, 240, 80, "Cancel");
        panel.Set("coverPanel", cover.gameObject).Set("nameInputField", field).Set("messageManager", messageManager).Set("nameChange", nameChange);

        nameManager.Set("coverPanel", cover.gameObject).Set("nameInputPanel", panel).Set("audioClip", AudioClip.Blank("SE/OpenNamePanel"));
        return nameManager;
    }
}
