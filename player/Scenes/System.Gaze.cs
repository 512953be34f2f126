/*
 * Builds the gaze-pointer module on one overlay canvas at sorting order 90, which holds
 * full-screen heatmap and particle images, the no-gaze indicator and the control UI. Beside it sit
 * a particle camera, a particle root and a head-pose model, which start inactive. TobiiGazePointer
 * is the hub: its switch, option and smoothing buttons all call its OnButtonClicked, and at the
 * end it receives the icons, panel, buttons, clips, head model and position printer. Each of the
 * three option toggles feeds the handler of its own component.
 */
using Panels;
using Tobii.Gaming.Examples.GazePointData;
using TobiiGazePointer;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>
    /// The gaze pointer (TobiiGazePointer) with its own canvas under the system UI: the heatmap,
    /// the particles and the no-gaze indicator, over them its switch and option buttons, the option
    /// panel (smoothing buttons, warning, heatmap and particle toggles) and the gaze position
    /// texts; and the head model.
    /// </summary>
    static partial void ComposeGazePointer(Transform root, Transform canvas)
    {
        var module = new GameObject("TobiiGazePointer");
        module.transform.SetParent(root, false);
        // A plain AudioSource here, not SESource, so this module's sound is not routed to the SE
        // mixer group; playOnAwake off keeps it silent until played.
        var audio = module.AddComponent<AudioSource>();
        audio.playOnAwake = false;

        // The overlay the heatmap, particles and warning are drawn on.
        var gazeCanvasObject = Compose.Canvas("GazeCanvas", 90, module.transform);
        gazeCanvasObject.AddComponent<SetMainCamToCanvas>();
        var gazeCanvas = gazeCanvasObject.GetComponent<Canvas>();

        // The overlay images take the screen size at build time; with raycastTarget off, pointer
        // input passes through them.
        var heatmapImage = Compose.UI("HeatmapImage", gazeCanvasObject.transform, 0, 0, Screen.width, Screen.height).AddComponent<RawImage>();
        heatmapImage.raycastTarget = false;

        var particleImage = Compose.UI("ParticleImage", gazeCanvasObject.transform, 0, 0, Screen.width, Screen.height).AddComponent<RawImage>();
        particleImage.raycastTarget = false;
        // Hidden to match the particle toggle, which starts off.
        particleImage.gameObject.SetActive(false);

        var noGaze = Compose.UI("NoGazeTrackedIndicator", gazeCanvasObject.transform, 0, 0, Screen.width, Screen.height);
        var indicator = Compose.Image("NoGazeIndicator", noGaze.transform, 0, 480, 600, 80);
        indicator.raycastTarget = false;
        Compose.Text("NoGazeText", indicator.transform, "No gaze detected", 0, 0, 600, 80);
        // ShowNoGazeDetection gets the inner indicator, while WarningSwitcher below gets the whole
        // noGaze holder, so the two act on different objects.
        noGaze.AddComponent<ShowNoGazeDetection>().Indicator = indicator.gameObject;

        // The particles, seen by their own camera into a texture shown on the overlay.
        var particleCamera = new GameObject("ParticleCamera").AddComponent<Camera>();
        particleCamera.transform.SetParent(module.transform, false);
        // Placed at z -100 with a transparent clear, so its texture carries only the particles
        // over the overlay.
        particleCamera.transform.position = new Vector3(0f, 0f, -100f);
        particleCamera.clearFlags = CameraClearFlags.SolidColor;
        particleCamera.backgroundColor = Color.clear;
        var particleSys = new GameObject("ParticleSystem").transform;
        particleSys.SetParent(module.transform, false);
        particleSys.gameObject.SetActive(false);

        // The head model: a head that turns (HeadRotation) inside a head that moves (HeadPosition).
        var headModel = new GameObject("HeadPoseModel");
        headModel.transform.SetParent(module.transform, false);
        var headPosition = new GameObject("HeadPosition").transform;
        headPosition.SetParent(headModel.transform, false);
        var headRotation = new GameObject("HeadRotation").transform;
        headRotation.SetParent(headPosition, false);
        // Head nests under HeadRotation, which nests under HeadPosition, so the turn is applied
        // inside the moved position.
        new GameObject("Head", typeof(MeshFilter), typeof(MeshRenderer)).transform.SetParent(headRotation, false);
        var headPose = headModel.AddComponent<HeadPoseController>()
            .Set("headRotation", headRotation)
            .Set("headPosition", headPosition);
        headModel.SetActive(false);

        // The buttons and the option panel over the overlays, at the lower left.
        var ui = Compose.UI("GazePointerUI", gazeCanvasObject.transform, 0, 0, Screen.width, Screen.height);
        var pointer = module.AddComponent<TobiiGazePointer.TobiiGazePointer>();
        // Each pair is indexed 0 for off or closed and 1 for on or open; both buttons start on
        // index 0.
        var switchIcons = new[] { Compose.Blank("GazeOffIcon"), Compose.Blank("GazeOnIcon") };
        var optionIcons = new[] { Compose.Blank("GazeOptionClosedIcon"), Compose.Blank("GazeOptionOpenIcon") };
        var switchButton = Compose.Button("SwitchButton", ui.transform, pointer.OnButtonClicked, -900, -480, 80, 80);
        switchButton.image.sprite = switchIcons[0];
        var optionButton = Compose.Button("OptionButton", ui.transform, pointer.OnButtonClicked, -810, -480, 80, 80);
        optionButton.image.sprite = optionIcons[0];

        var panelObject = Compose.Image("GazeOptionPanel", ui.transform, -640, -260, 560, 320).gameObject;
        var panel = panelObject.AddComponent<Panel>();
        Compose.Text("SmoothingLabel", panelObject.transform, "Smoothing", 0, 120, 520, 50);
        // One button per entry of filterSmoothingFactors, placed at x = -220 + i*110. For example
        // i=0 is at -220 and i=2 at 0, and each button is 100 wide, which leaves 10 between them.
        // The invariant culture makes 0.5 read "0.50" in every locale.
        var smoothingButtons = new Button[pointer.filterSmoothingFactors.Length];
        for (int i = 0; i < smoothingButtons.Length; i++)
        {
            var b = Compose.Button("SmoothingButton" + i, panelObject.transform, pointer.OnButtonClicked, -220 + i * 110, 60, 100, 60,
                pointer.filterSmoothingFactors[i].ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
            var outline = b.gameObject.AddComponent<Outline>();
            outline.effectColor = Color.yellow;
            outline.effectDistance = new Vector2(4f, -4f);
            smoothingButtons[i] = b;
        }

        // A 50×50 toggle at x -220 with its label 60 to the right on the same y; the three toggles
        // sit at y -20, -80 and -140, each 60 apart.
        Toggle LabelledToggle(string name, string label, float y, bool isOn)
        {
            var t = Compose.Toggle(name, panelObject.transform, isOn, -220, y, 50, 50);
            Compose.Text(name + "Label", panelObject.transform, label, 60, y, 440, 50);
            return t;
        }

        var warning = module.AddComponent<WarningSwitcher>();
        // The warning starts on, matching the indicator being active; the heatmap and particle
        // toggles start off.
        var warningToggle = LabelledToggle("WarningToggle", "No-gaze warning", -20, true);
        warning.Set("warningToggle", warningToggle).Set("noGazeTrackedIndicator", noGaze);
        warningToggle.onValueChanged.AddListener(warning.OnIsWarningValueChanged);

        var heatmap = module.AddComponent<HeatmapDrawer>();
        var heatmapToggle = LabelledToggle("HeatmapToggle", "Heatmap", -80, false);
        // Heat from 0 to 1 runs blue, cyan, green, yellow, red in even quarter steps, fully opaque
        // throughout.
        var gradient = new Gradient();
        gradient.SetKeys(
            new[]
            {
                new GradientColorKey(Color.blue, 0f), new GradientColorKey(Color.cyan, 0.25f), new GradientColorKey(Color.green, 0.5f),
                new GradientColorKey(Color.yellow, 0.75f), new GradientColorKey(Color.red, 1f)
            },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
        heatmap.gradient = gradient;
        heatmap.Set("heatmapImage", heatmapImage).Set("heatmapToggle", heatmapToggle);
        heatmapToggle.onValueChanged.AddListener(heatmap.OnIsHeatmapValueChanged);

        var particles = module.AddComponent<ParticleDrawer>();
        var particleToggle = LabelledToggle("ParticleToggle", "Particles", -140, false);
        particles.Set("particleToggle", particleToggle)
            .Set("particleSys", particleSys)
            .Set("particleCamera", particleCamera)
            .Set("particleImageRect", particleImage.rectTransform)
            .Set("particleImage", particleImage)
            .Set("canvas", gazeCanvas);
        particleToggle.onValueChanged.AddListener(particles.OnIsParticleValueChanged);
        // The panel is hidden only after its buttons, toggles and listeners are wired; its Panel
        // component is what the pointer receives as gazeOptionPanel.
        panelObject.SetActive(false);

        var gazePosition = Compose.UI("GazePosition", ui.transform, -640, -420, 400, 60).AddComponent<PrintGazePosition>();
        gazePosition.Set("xCoordText", Compose.Text("XCoordText", gazePosition.transform, "", -100, 0, 180, 60))
            .Set("yCoordText", Compose.Text("YCoordText", gazePosition.transform, "", 100, 0, 180, 60));

        // T is the pointer's keyboard key; the three blank clips are handed over in the order
        // close, open, switch.
        pointer.key = Key.T;
        pointer.Set("switchIcons", switchIcons)
            .Set("switchButton", switchButton)
            .Set("optionIcons", optionIcons)
            .Set("optionButton", optionButton)
            .Set("gazeOptionPanel", panel)
            .Set("smoothingButtons", smoothingButtons)
            .Set("audioClips", new[] { AudioClip.Blank("GazeOptionClose"), AudioClip.Blank("GazeOptionOpen"), AudioClip.Blank("GazeSwitch") })
            .Set("headPoseController", headPose)
            .Set("headPoseModel", headModel)
            .Set("printGazePosition", gazePosition);
    }
}
