using ChordSequencer;
using FM;
using Panels;
using ScriptableEvent;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>The sequence buttons' physics layer (ChordSpawner's overlap mask) and the walls' layer, left out of it.</summary>
    private const int CodeSequencerSequenceLayer = 8, CodeSequencerWallLayer = 9;

    /// <summary>
    /// The chord sequencer: chord buttons lying on the y = 0 plane of a 3D world seen from above
    /// (100 screen pixels a world unit), inside the screen rect "SequenceArea" and its four walls.
    /// SequenceSpawner builds a scale's chords in a row, ChordSpawner one chord at a free place;
    /// each button is named "SeqBtn_" + its chord (e.g. SeqBtn_Am). Two mode panels, swapped by
    /// ModeButton: SequencerPanel (CreateButton → CreatePanel, DeleteButton → DeletePanel,
    /// EditButton → EditPanel, SaveButton → the name entry, whose name saves the buttons through
    /// ChordSequencerDirector.OnDataNameChanged, LoadButton → DataListPanel) and MusicPlayPanel
    /// (PlayListButton → PlayListPanel, the song's title, copyright, time); items, transpose in key
    /// mode, controller and sound buttons.
    /// </summary>
    public static void CodeSequencerScene()
    {
        LayerMask.SetLayerName(CodeSequencerSequenceLayer, "Sequence");
        LayerMask.SetLayerName(CodeSequencerWallLayer, "Wall");

        var p = PlayBase();
        // The world camera looks straight down at the sequence plane; screen up is world +z.
        var camera = Camera.main;
        camera.transform.position = new Vector3(0f, 10f, 0f);
        camera.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
        camera.orthographic = true;
        camera.orthographicSize = Screen.height / 200f;
        ((RectTransform)p.chordText.transform).anchoredPosition = new Vector2(-60, 470);

        var director = new GameObject("ChordSequencerDirector").AddComponent<ChordSequencerDirector>();
        var musicDBManager = new GameObject("MusicDBManager").AddComponent<MusicDBManager>();
        new GameObject("SequenceContainer").AddComponent<SequenceContainer>();

        var midiMixerPanel = ComposeMidiMixerPanel(p.canvas);
        ((RectTransform)midiMixerPanel.transform).anchoredPosition = new Vector2(-480, 0);
        var items = ComposeItems(p, null, midiMixerPanel);
        var transpose = ComposeTranspose(p);
        var controller = ComposeController(p);
        var patchButtons = ComposePatchButtons(p);

        // The area the buttons live in, and its walls.
        var area = (RectTransform)Compose.UI("SequenceArea", p.canvas, -60, -40, 1240, 600).transform;
        var walls = new GameObject("PanelWorldBoundaryWalls").AddComponent<PanelWorldBoundaryWalls>();
        var wallColliders = new BoxCollider[4];
        string[] wallNames = { "LeftWall", "RightWall", "TopWall", "BottomWall" };
        for (int i = 0; i < 4; i++)
        {
            var wall = new GameObject(wallNames[i]) { layer = CodeSequencerWallLayer };
            wall.transform.SetParent(walls.transform, false);
            wallColliders[i] = wall.AddComponent<BoxCollider>();
        }
        walls.Set("boundaryPanel", area).Set("worldCamera", camera).Set("fixedY", 0f)
            .Set("leftWall", wallColliders[0]).Set("rightWall", wallColliders[1])
            .Set("topWall", wallColliders[2]).Set("bottomWall", wallColliders[3]);

        var template = CodeSequencerButtonTemplate();
        var sequenceSpawner = new GameObject("SequenceSpawner").AddComponent<SequenceSpawner>()
            .Set("sequenceButtonPrefab", template).Set("items", items)
            .Set("midiStreamManager", p.midiStreamManager).Set("soundFontManager", p.soundFontManager)
            .Set("boundaryPanel", area).Set("worldCamera", camera);
        var chordSpawner = new GameObject("ChordSpawner").AddComponent<ChordSpawner>()
            .Set("sequenceButtonPrefab", template).Set("items", items)
            .Set("midiStreamManager", p.midiStreamManager).Set("soundFontManager", p.soundFontManager)
            .Set("boundaryPanel", area).Set("worldCamera", camera)
            .Set("overlapMask", (LayerMask)(1 << CodeSequencerSequenceLayer));

        // Prefabs: UI objects held active under an inactive holder.
        var prefabs = Compose.UI("Prefabs", p.canvas);
        prefabs.SetActive(false);
        var deleteConfirmPrefab = CodeSequencerDeleteConfirm(prefabs.transform);

        // The two mode panels and the button swapping them.
        var sequencerObject = Compose.UI("SequencerPanel", p.canvas, -60, 330, 1240, 100);
        sequencerObject.AddComponent<CanvasGroup>();
        var sequencerPanel = sequencerObject.AddComponent<SequencerPanel>();
        Compose.Button("CreateButton", sequencerObject.transform, sequencerPanel.OnButtonClicked, -500, 0, 180, 80, "Create");
        Compose.Button("DeleteButton", sequencerObject.transform, sequencerPanel.OnButtonClicked, -300, 0, 180, 80, "Delete");
        Compose.Button("EditButton", sequencerObject.transform, sequencerPanel.OnButtonClicked, -100, 0, 180, 80, "Edit");
        Compose.Button("SaveButton", sequencerObject.transform, sequencerPanel.OnButtonClicked, 300, 0, 180, 80, "Save");
        Compose.Button("LoadButton", sequencerObject.transform, sequencerPanel.OnButtonClicked, 500, 0, 180, 80, "Load");

        var musicObject = Compose.UI("MusicPlayPanel", p.canvas, -60, 330, 1240, 100);
        musicObject.AddComponent<CanvasGroup>();
        var musicPlayPanel = musicObject.AddComponent<MusicPlayPanel>();
        Compose.Button("PlayListButton", musicObject.transform, musicPlayPanel.OnButtonClicked, -520, 0, 180, 80, "Play list");
        musicPlayPanel.Set("titleText", Compose.Text("TitleText", musicObject.transform, "", -100, 20, 600, 50))
            .Set("copyrightText", Compose.Text("CopyrightText", musicObject.transform, "", -100, -30, 600, 40))
            .Set("playTimeText", Compose.Text("PlayTimeText", musicObject.transform, "", 420, 0, 360, 60));
        musicObject.SetActive(false);

        var modeButton = Compose.Button("ModeButton", p.canvas, director.OnButtonClicked, -860, -470, 100, 100);

        // The overlays: the play list, the delete, edit and create panels, the saved data's list,
        // and the name entry on its own canvases above them.
        var (playListPanel, chordsGenerateToggle) = CodeSequencerPlayList(p.canvas, deleteConfirmPrefab);
        musicPlayPanel.Set("playListPanel", playListPanel);
        var deletePanel = CodeSequencerDeletePanel(p.canvas, area, director, items, camera, deleteConfirmPrefab);
        var editPanel = CodeSequencerEditPanel(p.canvas, area, items, p.midiStreamManager, camera, CodeSequencerEditDialog(prefabs.transform));
        var createPanel = CodeSequencerCreatePanel(p.canvas, director, deletePanel, deleteConfirmPrefab);
        var dataNameChange = Compose.Event<GameEventWithString>("DataNameChange");
        var nameManager = ComposeNameEntry(dataNameChange);
        var dataListPanel = CodeSequencerDataList(p.canvas, director, nameManager, deleteConfirmPrefab);
        sequencerPanel.Set("createPanel", createPanel).Set("deletePanel", deletePanel).Set("editPanel", editPanel)
            .Set("playListPanel", playListPanel).Set("dataListPanel", dataListPanel).Set("nameManager", nameManager);

        director.Set("soundFontManager", p.soundFontManager)
            .Set("midiFileManager", p.midiFileManager)
            .Set("musicDBManager", musicDBManager)
            .Set("patchButtons", patchButtons)
            .Set("items", items)
            .Set("transpose", transpose)
            .Set("controller", controller)
            .Set("chordText", p.chordText)
            .Set("sequencerPanel", sequencerPanel)
            .Set("musicPlayPanel", musicPlayPanel)
            .Set("sequenceSpawner", sequenceSpawner)
            .Set("chordSpawner", chordSpawner)
            .Set("modePanels", new[] { sequencerObject, musicObject })
            .Set("modeButton", modeButton)
            .Set("modeButtonIcons", new[] { Compose.Blank("SequencerModeIcon"), Compose.Blank("MusicPlayModeIcon") })
            .Set("defaultScaleIndex", 0)
            .Set("sceneLoader", p.sceneLoader)
            .Set("chordsGenerateToggle", chordsGenerateToggle);

        var d = director.gameObject;
        d.Listen(Compose.Event("SoundFontLoad"), director.OnSoundFontLoaded);
        d.Listen(Compose.Event<GameEventWithInt>("KeyChange"), director.OnKeyChanged);
        d.Listen(Compose.Event<GameEventWithInt>("PlayListLoad"), director.OnPlayListLoaded);
        d.Listen(Compose.Event<GameEventWithBool>("ChordsGenerate"), director.OnChordGenerated);
        d.Listen(Compose.Event<GameEventWithInt>("PlayStatusChange"), director.OnPlayStatusChanged);
        d.Listen(Compose.Event<GameEventWithString>("FileChordChange"), director.OnChordChanged);
        d.Listen(dataNameChange, director.OnDataNameChanged);
        ListenSystem(d, director.OnReturnTo, director.OnScreenshoted);
    }

    /// <summary>
    /// The sequence button prefab, active under an inactive holder: a 1.2 × 0.8 box on the plane
    /// (SequenceButton, BoxCollider, a weightless damped Rigidbody, SequenceContainerChild), its
    /// shaking "Visual" child (ContinuesNoiseShaker, VisualShakeApplier) carrying the label.
    /// </summary>
    private static GameObject CodeSequencerButtonTemplate()
    {
        var holder = new GameObject("SequencePrefabs");
        holder.SetActive(false);
        var button = new GameObject("SequenceButton") { layer = CodeSequencerSequenceLayer };
        button.transform.SetParent(holder.transform, false);
        button.AddComponent<BoxCollider>().size = new Vector3(1.2f, 0.4f, 0.8f);
        var body = button.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.linearDamping = 5f;
        var visual = new GameObject("Visual");
        visual.transform.SetParent(button.transform, false);
        var shaker = visual.AddComponent<ContinuesNoiseShaker>();
        visual.AddComponent<VisualShakeApplier>();
        var labelCanvas = new GameObject("LabelCanvas");
        labelCanvas.transform.SetParent(visual.transform, false);
        labelCanvas.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        labelCanvas.transform.localScale = Vector3.one * 0.01f;
        labelCanvas.AddComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        var label = Compose.Text("ChordNameText", labelCanvas.transform, "", 0, 0, 120, 80);
        button.AddComponent<SequenceButton>().Set("chordNameText", label).Set("visualShaker", shaker);
        button.AddComponent<SequenceContainerChild>();
        return button;
    }

    /// <summary>The yes/no prompt prefab (DeleteConfirmPanel: MessageText, NameText, YesButton, NoButton).</summary>
    private static GameObject CodeSequencerDeleteConfirm(Transform holder)
    {
        var panel = Compose.Image("DeleteConfirmPanel", holder, 0, 0, 700, 360).gameObject;
        panel.AddComponent<DeleteConfirmPanel>()
            .Set("messageText", Compose.Text("MessageText", panel.transform, "", 0, 100, 640, 100))
            .Set("nameText", Compose.Text("NameText", panel.transform, "", 0, 20, 640, 60))
            .Set("yesButton", Compose.Button("YesButton", panel.transform, -150, -110, 200, 80, "Yes"))
            .Set("noButton", Compose.Button("NoButton", panel.transform, 150, -110, 200, 80, "No"));
        return panel;
    }

    /// <summary>A dropdown with the item template CreatePanel lays out (Template/Viewport/Content/Item with its check mark and label).</summary>
    private static TMP_Dropdown CodeSequencerDropdown(string name, Transform parent, float x, float y, float w)
    {
        var dropdown = Compose.Dropdown(name, parent, x, y, w, 70);
        var templateObject = Compose.UI("Template", dropdown.transform, 0, -190, w, 308);
        var viewport = Compose.UI("Viewport", templateObject.transform, 0, 0, w, 308);
        var content = Compose.UI("Content", viewport.transform, 0, 0, w, 68);
        var item = Compose.Toggle("Item", content.transform, false, 0, 0, w, 60);
        item.graphic.name = "Item Checkmark";
        dropdown.template = (RectTransform)templateObject.transform;
        dropdown.itemText = Compose.Text("Item Label", item.transform, "", 0, 0, w, 60);
        templateObject.SetActive(false);
        return dropdown;
    }

    /// <summary>
    /// CreatePanel behind its cover: a scale (ScaleDropdown, ScaleCreateButton with its confirm),
    /// or one chord (ChordBaseDropdown, ChordTypeDropdown, ChordOcDownButton, ChordOcInputField,
    /// ChordOcUpButton, ChordCreateButton); CloseButton.
    /// </summary>
    private static CreatePanel CodeSequencerCreatePanel(Transform canvas, ChordSequencerDirector director, DeletePanel deletePanel, GameObject deleteConfirmPrefab)
    {
        var cover = HiddenPanel("CreateCover", canvas, 0, 0, Screen.width, Screen.height);
        var panelObject = HiddenPanel("CreatePanel", canvas, 0, 0, 1000, 760);
        var createPanel = panelObject.AddComponent<CreatePanel>();
        var t = panelObject.transform;
        var scale = CodeSequencerDropdown("ScaleDropdown", t, -150, 250, 460);
        Compose.Button("ScaleCreateButton", t, createPanel.OnButtonClicked, 300, 250, 240, 80, "Create scale");
        var chordBase = CodeSequencerDropdown("ChordBaseDropdown", t, -340, 50, 180);
        var chordType = CodeSequencerDropdown("ChordTypeDropdown", t, -60, 50, 300);
        Compose.Button("ChordOcDownButton", t, createPanel.OnButtonClicked, 160, 50, 70, 70, "-");
        var octave = Compose.InputField("ChordOcInputField", t, 260, 50, 110, 70);
        Compose.Button("ChordOcUpButton", t, createPanel.OnButtonClicked, 360, 50, 70, 70, "+");
        Compose.Button("ChordCreateButton", t, createPanel.OnButtonClicked, 0, -120, 300, 80, "Create chord");
        Compose.Button("CloseButton", t, createPanel.OnButtonClicked, 0, -300, 240, 80, "Close");
        scale.onValueChanged.AddListener(createPanel.OnScaleDropdownValueChanged);
        chordBase.onValueChanged.AddListener(createPanel.OnChordBaseDropdownValueChanged);
        chordType.onValueChanged.AddListener(createPanel.OnChordTypeDropdownValueChanged);
        return createPanel.Set("scaleDropdown", scale).Set("chordBaseDropdown", chordBase)
            .Set("chordTypeDropdown", chordType).Set("chordOcInputField", octave)
            .Set("coverPanel", cover.GetComponent<Panel>()).Set("chordSequencerDirector", director)
            .Set("createPanel", panelObject.GetComponent<Panel>()).Set("deletePanel", deletePanel)
            .Set("deleteConfirmPrefab", deleteConfirmPrefab);
    }

    /// <summary>
    /// The play list with ChordsGenerateToggle (on), asking before the song's chords replace the
    /// buttons.
    /// </summary>
    private static (PlayListPanel, Toggle) CodeSequencerPlayList(Transform canvas, GameObject deleteConfirmPrefab)
    {
        var playListPanel = ComposePlayList(canvas);
        var toggle = Compose.Toggle("ChordsGenerateToggle", playListPanel.transform.Find("PlayList"), true, 0, -370, 60, 60);
        Compose.Text("ChordsGenerateText", toggle.transform, "コード生成 / Chords", 160, 0, 240, 60);
        playListPanel.Set("chordsGenerateToggle", toggle)
            .Set("chordsGenerate", Compose.Event<GameEventWithBool>("ChordsGenerate"))
            .Set("confirmChordGeneration", true)
            .Set("deleteConfirmPrefab", deleteConfirmPrefab);
        return (playListPanel, toggle);
    }

    /// <summary>
    /// DeletePanel over the sequence area (DeleteAllButton, DeleteAllConfirm with YesButton and
    /// NoButton); a hovered or clicked button asks before it goes, in a copy of the yes/no prefab.
    /// </summary>
    private static DeletePanel CodeSequencerDeletePanel(Transform canvas, RectTransform area, ChordSequencerDirector director, Items items, Camera camera, GameObject deleteConfirmPrefab)
    {
        var panelObject = HiddenPanel("DeletePanel", canvas, area.anchoredPosition.x, area.anchoredPosition.y, area.sizeDelta.x, area.sizeDelta.y);
        panelObject.GetComponent<Image>().raycastTarget = false;
        var deletePanel = panelObject.AddComponent<DeletePanel>();
        var deleteAll = Compose.Button("DeleteAllButton", panelObject.transform, deletePanel.OnButtonClicked, 520, 250, 180, 70, "Delete all");
        var confirm = Compose.Image("DeleteAllConfirm", panelObject.transform, 0, 0, 700, 360).gameObject;
        Compose.Text("MessageText", confirm.transform, "すべてのコードを削除しますか？ / Delete all chords?", 0, 80, 640, 100);
        Compose.Button("YesButton", confirm.transform, deletePanel.OnButtonClicked, -150, -110, 200, 80, "Yes");
        Compose.Button("NoButton", confirm.transform, deletePanel.OnButtonClicked, 150, -110, 200, 80, "No");
        return deletePanel.Set("deletePanel", panelObject.GetComponent<Panel>())
            .Set("chordSequencerDirector", director)
            .Set("deleteAllConfirmPanel", confirm)
            .Set("deleteAllButton", deleteAll)
            .Set("deleteConfirmPrefab", deleteConfirmPrefab)
            .Set("items", items)
            .Set("worldCamera", camera)
            .Set("hitMask", (LayerMask)(1 << CodeSequencerSequenceLayer));
    }

    /// <summary>
    /// EditPanel over the sequence area: a hovered or clicked button opens a copy of the edit
    /// dialog prefab inside it.
    /// </summary>
    private static EditPanel CodeSequencerEditPanel(Transform canvas, RectTransform area, Items items, MidiStreamManager midiStreamManager, Camera camera, GameObject editDialogPrefab)
    {
        var panelObject = HiddenPanel("EditPanel", canvas, area.anchoredPosition.x, area.anchoredPosition.y, area.sizeDelta.x, area.sizeDelta.y);
        panelObject.GetComponent<Image>().raycastTarget = false;
        return panelObject.AddComponent<EditPanel>()
            .Set("editPanel", panelObject.GetComponent<Panel>())
            .Set("editDialogPrefab", editDialogPrefab)
            .Set("items", items)
            .Set("midiStreamManager", midiStreamManager)
            .Set("worldCamera", camera)
            .Set("hitMask", (LayerMask)(1 << CodeSequencerSequenceLayer));
    }

    /// <summary>
    /// The edit dialog prefab, active under the inactive holder (EditDialog hides itself in Awake
    /// until Init opens it): ChordNameText (the whole name), BaseNoteText + ChordNameInputField (the
    /// root and the suffix one may edit) + OnNoteText (the slash bass), PreviewButton (held, it
    /// sounds the chord: SequencePressHandler), the notes in NoteContent (NoteItem copies, highest
    /// first), AddNoteDropdown + AddNoteButton, OctaveUpButton, OctaveDownButton, DeleteModeToggle
    /// (a tapped note is deleted), ResetButton, SaveButton, CloseButton. The note item and the
    /// drag placeholder are prefabs of their own in the same holder.
    /// </summary>
    private static GameObject CodeSequencerEditDialog(Transform holder)
    {
        var image = Compose.Image("EditDialog", holder, 0, 0, 620, 580);
        var dialog = image.gameObject.AddComponent<EditDialog>();
        var t = image.transform;
        var chordName = Compose.Text("ChordNameText", t, "", 0, 240, 560, 70);
        var baseNote = Compose.Text("BaseNoteText", t, "", -250, 160, 70, 60);
        var input = Compose.InputField("ChordNameInputField", t, -110, 160, 200, 60);
        input.onValueChanged.AddListener(dialog.OnInputFieldValueChanged);
        var onNote = Compose.Text("OnNoteText", t, "", 40, 160, 100, 60);
        var preview = Compose.Button("PreviewButton", t, 200, 160, 180, 60);
        Compose.Text("PreviewText", preview.transform, "", 0, 0, 180, 60);
        preview.gameObject.AddComponent<SequencePressHandler>().Set("dialog", dialog);

        var content = Compose.UI("NoteContent", t, -140, -70, 260, 360);
        var layout = content.AddComponent<VerticalLayoutGroup>();
        layout.spacing = 4f;
        layout.childForceExpandHeight = false;

        var addNoteDropdown = CodeSequencerDropdown("AddNoteDropdown", t, 100, 70, 140);
        var addNote = Compose.Button("AddNoteButton", t, 230, 70, 100, 70, "+");
        var octaveUp = Compose.Button("OctaveUpButton", t, 100, -20, 140, 70, "Oct +");
        var octaveDown = Compose.Button("OctaveDownButton", t, 230, -20, 100, 70, "Oct -");
        var deleteMode = Compose.Toggle("DeleteModeToggle", t, false, 60, -110, 60, 60);
        Compose.Text("DeleteModeText", deleteMode.transform, "削除 / Delete", 140, 0, 200, 60);
        var reset = Compose.Button("ResetButton", t, 165, -190, 230, 60, "Reset");
        var save = Compose.Button("SaveButton", t, 100, -260, 140, 60, "Save");
        var close = Compose.Button("CloseButton", t, 240, -260, 120, 60, "Close");

        dialog.Set("contentRoot", (RectTransform)content.transform)
            .Set("noteItemPrefab", CodeSequencerNoteItem(holder))
            .Set("chordNameInput", input).Set("addNoteButton", addNote).Set("saveButton", save)
            .Set("closeButton", close).Set("resetButton", reset).Set("sequenceButton", preview)
            .Set("octaveUpButton", octaveUp).Set("octaveDownButton", octaveDown)
            .Set("addNoteDropdown", addNoteDropdown)
            .Set("chordNameText", chordName).Set("baseNoteText", baseNote).Set("onNoteText", onNote)
            .Set("deleteModeToggle", deleteMode).Set("deleteModeTint", image)
            .Set("placeholderPrefab", (RectTransform)CodeSequencerNoteSlot(holder).transform);
        return image.gameObject;
    }

    /// <summary>A note of the edit dialog (NoteItem with its label "NoteText", a sprite for each of the five note colours).</summary>
    private static NoteItem CodeSequencerNoteItem(Transform holder)
    {
        var button = Compose.Button("NoteItem", holder, 0, 0, 240, 48);
        var label = Compose.Text("NoteText", button.transform, "", 0, 0, 240, 48);
        button.gameObject.AddComponent<LayoutElement>();
        button.gameObject.AddComponent<CanvasGroup>();
        var sprites = new Sprite[5];
        for (int i = 0; i < sprites.Length; i++) sprites[i] = Compose.Blank("NoteItem" + i);
        return button.gameObject.AddComponent<NoteItem>()
            .Set("label", label)
            .Set("sprites", sprites);
    }

    /// <summary>The gap a dragged note leaves in the list.</summary>
    private static GameObject CodeSequencerNoteSlot(Transform holder)
    {
        var slot = Compose.UI("NoteSlot", holder, 0, 0, 240, 48);
        slot.AddComponent<LayoutElement>();
        return slot;
    }

    /// <summary>
    /// DataListPanel: its cover and list panels ("DataListCover", "DataList"), the saved names
    /// (DataListRecyclerView, items DataItem0.., newest first), CloseButton, RenameButton (through
    /// the name entry), DeleteButton (asking first) and LoadButton.
    /// </summary>
    private static DataListPanel CodeSequencerDataList(Transform canvas, ChordSequencerDirector director, NameManager.NameManager nameManager, GameObject deleteConfirmPrefab)
    {
        var root = Compose.UI("DataListPanel", canvas, 0, 0, Screen.width, Screen.height);
        root.AddComponent<CanvasGroup>();
        var cover = HiddenPanel("DataListCover", root.transform, 0, 0, Screen.width, Screen.height);
        var list = HiddenPanel("DataList", root.transform, 0, 0, 1000, 860);
        var content = Compose.UI("Content", list.transform, 0, 40, 900, 660);
        var item = Compose.Button("DataItemTemplate", content.transform, 0, 280, 860, 80);
        Compose.Text("NameText", item.transform, "", 20, 0, 760, 70);
        Compose.Image("SelectedMark", item.transform, -400, 0, 40, 40);
        Compose.DwellSlider(item);
        item.gameObject.SetActive(false);
        var recycler = content.AddComponent<DataListRecyclerView>();
        var dataListPanel = root.AddComponent<DataListPanel>();
        Compose.Button("CloseButton", list.transform, dataListPanel.OnButtonClicked, -345, -370, 210, 80, "Close");
        Compose.Button("RenameButton", list.transform, dataListPanel.OnButtonClicked, -115, -370, 210, 80, "Rename");
        Compose.Button("DeleteButton", list.transform, dataListPanel.OnButtonClicked, 115, -370, 210, 80, "Delete");
        Compose.Button("LoadButton", list.transform, dataListPanel.OnButtonClicked, 345, -370, 210, 80, "Load");
        recycler.Set("dataListPanel", dataListPanel).Set("itemTemplate", item).Set("content", (RectTransform)content.transform);
        return dataListPanel.Set("dataListRecyclerView", recycler)
            .Set("dataListPanel", list.GetComponent<Panel>())
            .Set("coverPanel", cover.GetComponent<Panel>())
            .Set("chordSequencerDirector", director)
            .Set("nameManager", nameManager)
            .Set("deleteConfirmPrefab", deleteConfirmPrefab);
    }
}
