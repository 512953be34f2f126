using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ChordSequencer;
using TMPro;
using UniGLTF;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The chord sequencer's delete and edit modes and its saved arrangements, reached as the player
/// does: title → CodeSequencerButton, C major's seven buttons ("SeqBtn_" + chord) at the start.
/// DeleteButton and EditButton switch the modes in which pointing at a button asks to delete it or
/// opens its edit dialog; SaveButton opens the name entry, LoadButton the list of saved names
/// (DataItem0.., newest first), all kept in SaveData/ChordSequencer.es3.
/// </summary>
public class ChordSequencerDataTests : GameTest
{
    private static readonly string[] CMajor = { "C", "Dm", "Em", "F", "G", "Am", "Bdim" };
    private const string SaveFile = "SaveData/ChordSequencer.es3";

    /// <summary>Opens the sequencer and runs until the sound font has loaded and the C major buttons are there.</summary>
    private void Open()
    {
        Start();
        Do("click CodeSequencerButton", "frames 125");
        for (int i = 0; i < 120 && Buttons().Length < 7; i++) Do("frames 1");
        Assert.Equal("CodeSequencerScene", SceneManager.GetActiveScene().name);
        Do("frames 2");
    }

    private string[] During(params string[] commands)
    {
        int from = Log.Count;
        Do(commands);
        return Log.Skip(from).ToArray();
    }

    /// <summary>The texts shown, one "NAME: text" a line.</summary>
    private string[] Shown() => Do("show").Split('\n');

    private static string Text(string name) => Game.Find(name).GetComponent<TMP_Text>().text;

    private static SequenceButton[] Buttons() => Game.ActiveObjects().Select(g => g.GetComponent<SequenceButton>())
        .Where(b => b != null).ToArray();

    private static string[] Chords() => Buttons().Select(b => b.chordName).ToArray();

    private static SequenceButton Button(string chord) => Game.Find("SeqBtn_" + chord).GetComponent<SequenceButton>();

    /// <summary>The edit dialog's notes from top to bottom, as their labels read.</summary>
    private static string[] Notes() => Game.ActiveObjects().Where(g => g.name == "NoteText").Select(g => g.GetComponent<TMP_Text>().text).ToArray();

    private static string[] DataNames() => Game.ActiveObjects().Where(g => g.name.StartsWith("DataItem"))
        .Select(g => g.transform.Find("NameText").GetComponent<TMP_Text>().text).ToArray();

    private static string[] SavedNames() => ES3.FileExists(SaveFile) ? ES3.GetKeys(SaveFile) : Array.Empty<string>();

    /// <summary>Each button as saved: id, chord, notes, position and scale.</summary>
    private static string[] Describe() => Buttons().Select(b =>
        $"{b.id} {b.chordName} {string.Join(",", b.notes)} {b.transform.position.ToString("F3")} {b.transform.localScale.ToString("F3")}").ToArray();

    /// <summary>Saves the buttons under a name typed into the name entry, waiting out its fades.</summary>
    private void SaveAs(string name) => Do("click SaveButton", "frames 70", $"type NameInputField {name}", "click NameInputPanel/OKButton", "frames 70");

    private void OpenDataList() => Do("click LoadButton", "frames 40");

    [Fact]
    public void InDeleteModePointingAtAButtonAsksToDeleteItsChordYesRemovesItNoKeepsIt()
    {
        Open();
        Do("click DeleteButton", "frames 30", "enter SeqBtn_Am");
        var asked = Shown();
        Assert.Contains("MessageText: このコードを削除しますか？", asked);
        Assert.Contains("NameText: Am", asked);
        Do("click DeletePanel/NoButton", "frames 2");
        Assert.Equal(CMajor, Chords());
        Assert.DoesNotContain("NameText: Am", Shown());

        // The pointer leaves the buttons before pointing at Am again.
        Do("mouse 400 250", "frames 5", "enter SeqBtn_Am", "click DeletePanel/YesButton", "frames 2");
        Assert.Contains("Am: 削除処理実行", Log);
        Assert.Equal(CMajor.Where(c => c != "Am"), Chords());

        // Out of delete mode, pointing only plays.
        Do("click DeleteButton", "frames 30", "mouse 400 250", "frames 5", "enter SeqBtn_G");
        Assert.DoesNotContain("MessageText: このコードを削除しますか？", Shown());
    }

    [Fact]
    public void DeleteAllAsksAndYesRemovesEveryButtonNoKeepsThem()
    {
        Open();
        Do("click DeleteButton", "frames 30", "click DeleteAllButton");
        Assert.Contains("MessageText: すべてのコードを削除しますか？ / Delete all chords?", Shown());
        Do("click DeleteAllConfirm/NoButton", "frames 5");
        Assert.Equal(CMajor, Chords());
        Assert.Null(Game.Find("DeleteAllConfirm"));

        Do("click DeleteAllButton", "click DeleteAllConfirm/YesButton", "frames 2");
        Assert.Empty(Buttons());
        Assert.Equal(7, LogCount("Audio play SE/Cancel8"));
        Assert.False(Game.Find("DeleteAllButton").GetComponent<Button>().interactable);
    }

    [Fact]
    public void TheEditDialogChangesTheNotesAndSavingRenamesTheButtonWithItsSlashBass()
    {
        Open();
        Do("click EditButton", "frames 30", "enter SeqBtn_C");
        Assert.Equal(new[] { "G4  (67)", "E4  (64)", "C4  (60)" }, Notes());
        Assert.Equal("C", Text("EditPanel/ChordNameText"));

        // Held, the preview sounds the chord being edited, top note first.
        Assert.Equal(new[] { "MIDI NoteOn ch15 note67 vel100", "MIDI NoteOn ch15 note64 vel100", "MIDI NoteOn ch15 note60 vel100" },
            During("down PreviewButton").Where(l => l.StartsWith("MIDI NoteOn")));
        Assert.Contains("MIDI NoteOff ch15 note60", During("up PreviewButton"));

        // A# goes above the highest note; the suffix is typed; the octave rises for all.
        Do("select AddNoteDropdown 10", "click EditPanel/AddNoteButton", "type ChordNameInputField 7");
        Assert.Equal(new[] { "A#4  (70)", "G4  (67)", "E4  (64)", "C4  (60)" }, Notes());
        Assert.Equal("C7", Text("EditPanel/ChordNameText"));
        Do("click OctaveUpButton");
        Assert.Equal(new[] { "A#5  (82)", "G5  (79)", "E5  (76)", "C5  (72)" }, Notes());

        // The lowest note dragged to the top rises by octaves above every other; E is now the bass.
        var top = Game.ScreenPoint(Game.Find("NoteContent")) + new Vector2(0, 150);
        Do($"drag NoteItem(Clone)[3] {top.x} {top.y}");
        Assert.Equal(new[] { "C6  (84)", "A#5  (82)", "G5  (79)", "E5  (76)" }, Notes());
        Assert.Equal("C7/E", Text("EditPanel/ChordNameText"));
        Assert.Equal("C", Button("C").chordName);

        Do("click EditPanel/SaveButton", "click EditPanel/CloseButton", "frames 2");
        Assert.Null(Game.Find("NoteContent"));
        var c = Button("C");
        Assert.Equal("C7/E", c.chordName);
        Assert.Equal("C7/E", c.transform.Find("Visual/LabelCanvas/ChordNameText").GetComponent<TMP_Text>().text);
        Assert.Equal(new[] { 76, 79, 82, 84 }, c.notes);
    }

    [Fact]
    public void AnEditDialogMadeInactiveOpensWithItsNotesTheFirstTime()
    {
        Open();
        Find<EditDialog>("EditDialog").gameObject.SetActive(false);
        Do("click EditButton", "frames 30", "enter SeqBtn_C");
        Assert.Equal(new[] { "G4  (67)", "E4  (64)", "C4  (60)" }, Notes());
    }

    [Fact]
    public void NotesAreDeletedDownToTheMinimumResetBringsThemBackAndClosingWithoutSavingKeepsTheButton()
    {
        Open();
        Do("click EditButton", "frames 30", "enter SeqBtn_Am", "toggle DeleteModeToggle on");
        Assert.False(Game.Find("AddNoteButton").GetComponent<Button>().interactable);
        // Each tap deletes the top note; the last one stays.
        Do("click NoteItem(Clone)", "click NoteItem(Clone)", "click NoteItem(Clone)");
        Assert.Equal(new[] { "A4  (69)" }, Notes());

        Do("click ResetButton");
        Assert.Equal(new[] { "E5  (76)", "C5  (72)", "A4  (69)" }, Notes());
        Assert.False(Game.Find("DeleteModeToggle").GetComponent<Toggle>().isOn);

        Do("click OctaveDownButton", "select AddNoteDropdown 7", "click EditPanel/AddNoteButton", "click EditPanel/CloseButton", "frames 2");
        Assert.Equal("Am", Button("Am").chordName);
        Assert.Equal(new[] { 69, 72, 76 }, Button("Am").notes);

        // Once the pointer has left the buttons, pointing at another opens its dialog.
        Do("mouse 400 250", "frames 5", "enter SeqBtn_G");
        Assert.Equal(new[] { "D5  (74)", "B4  (71)", "G4  (67)" }, Notes());
    }

    [Fact]
    public void SavingOffersADatedNameAndKeepsEveryButtonAndTheKeyUnderANewNameOnly()
    {
        Open();
        // Up to C#; the buttons keep the names they were made with: SeqBtn_F is F# now.
        Do("click KeyUpButton", "scroll SeqBtn_F 1", "scroll SeqBtn_F 1");
        var g = Game.ScreenPoint(Game.Find("SeqBtn_G"));
        Do($"drag SeqBtn_G {g.x} {g.y + 150} 60", "frames 30");

        Do("click SaveButton", "frames 70");
        var offered = Game.Find("NameInputField").GetComponent<TMP_InputField>().text;
        Assert.Matches(@"^Chord_\d{14}$", offered);
        var when = DateTime.ParseExact(offered[6..], "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        Assert.InRange(DateTime.Now - when, TimeSpan.Zero, TimeSpan.FromMinutes(1));

        Do("type NameInputField MySong", "click NameInputPanel/OKButton", "frames 70");
        Assert.True(File.Exists(Path.Combine(UserData, SaveFile)));
        var saved = ES3.Load<List<string[]>>("MySong", SaveFile);
        var buttons = Buttons();
        Assert.Equal(buttons.Length + 1, saved.Count);
        for (int i = 0; i < buttons.Length; i++)
        {
            var b = buttons[i];
            // A comma in a chord name is kept as 𱁬, apart from the fields' commas.
            Assert.Equal(new[] { b.id.ToString(), b.chordName.Replace(",", "𱁬"), string.Join(",", b.transform.position.ToArray()),
                string.Join(",", b.notes), string.Join(",", b.transform.localScale.ToArray()) }, saved[i]);
        }
        Assert.Equal("1.04,1,1.04", saved[3][4]);
        Assert.Equal(new[] { "61" }, saved[^1]);

        // The same name again is refused with a message, and nothing is written.
        Do("click SaveButton", "frames 70", "type NameInputField MySong", "click NameInputPanel/OKButton", "frames 70");
        Assert.Equal("同じ名前がすでにあります", Text("MessagePanel/MessageText"));
        Assert.NotNull(Game.Find("NameInputPanel"));
        Assert.Equal(new[] { "MySong" }, SavedNames());
    }

    [Fact]
    public void LoadingASavedNameRebuildsExactlyItsButtonsAndKeyAlsoInANewRun()
    {
        Open();
        Do("click KeyUpButton", "scroll SeqBtn_F 1");
        var g = Game.ScreenPoint(Game.Find("SeqBtn_G"));
        Do($"drag SeqBtn_G {g.x} {g.y + 150} 60", "frames 120");
        var arrangement = Describe();
        SaveAs("MySong");

        // Changed afterwards: another key, and a button gone.
        Do("click KeyUpButton", "click DeleteButton", "frames 30", "enter SeqBtn_Dm", "click DeletePanel/YesButton", "click DeleteButton", "frames 30");
        Assert.Equal(6, Buttons().Length);

        OpenDataList();
        Assert.Equal(new[] { "MySong" }, DataNames());
        Do("click DataItem0", "click DataList/LoadButton", "frames 2");
        Assert.Equal(arrangement, Describe());
        Assert.Equal("C#4", Text("KeyValueText"));
        // The loaded name is marked in the list.
        Assert.NotEqual(Color.white, Game.Find("DataItem0").GetComponent<Image>().color);

        // A new run starts in C major; loading gives the same arrangement.
        Open();
        Assert.Equal(CMajor, Chords());
        OpenDataList();
        Do("click DataItem0", "click DataList/LoadButton", "frames 2", "click DataList/CloseButton", "frames 40");
        Assert.Equal(arrangement, Describe());
        Assert.Equal("C#4", Text("KeyValueText"));
        Assert.Null(Game.Find("DataList"));

        // Its key goes on from there: one step up moves every loaded button a semitone.
        Do("click KeyUpButton");
        Assert.Equal(new[] { 62, 66, 69 }, Buttons()[0].notes);
    }

    [Fact]
    public void ASavedNameIsRenamedToAFreeNameAndDeletedAfterAsking()
    {
        Open();
        SaveAs("First");
        var first = ES3.Load<List<string[]>>("First", SaveFile);
        Do("click KeyUpButton");
        SaveAs("Second");
        OpenDataList();
        Assert.Equal(new[] { "Second", "First" }, DataNames());

        // Renaming First: the name entry offers it; a name in use is refused, a free one moves the data.
        Do("click DataItem1", "click DataList/RenameButton", "frames 70");
        Assert.Equal("First", Game.Find("NameInputField").GetComponent<TMP_InputField>().text);
        Do("type NameInputField Second", "click NameInputPanel/OKButton", "frames 5");
        Assert.Equal("同じ名前がすでにあります", Text("MessagePanel/MessageText"));
        Do("frames 70", "click MessagePanel/OKButton", "frames 70");
        Do("type NameInputField Renamed", "click NameInputPanel/OKButton", "frames 70");
        Assert.Equal(new[] { "Renamed", "Second" }, DataNames());
        Assert.Equal(new[] { "Second", "Renamed" }, SavedNames());
        Assert.Equal(first, ES3.Load<List<string[]>>("Renamed", SaveFile));

        // Deleting Second asks first; no keeps it, yes removes it from the list and the file.
        Do("click DataItem1", "click DataList/DeleteButton");
        Assert.Equal("このデータを削除しますか？", Text("DataDeleteConfirmOverlay/MessageText"));
        Assert.Equal("Second", Text("DataDeleteConfirmOverlay/NameText"));
        Do("click DataDeleteConfirmOverlay/NoButton", "frames 2");
        Assert.Equal(new[] { "Renamed", "Second" }, DataNames());
        Do("click DataList/DeleteButton", "click DataDeleteConfirmOverlay/YesButton", "frames 2");
        Assert.Equal(new[] { "Renamed" }, DataNames());
        Assert.Equal(new[] { "Renamed" }, SavedNames());
    }
}
