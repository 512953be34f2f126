/// <summary>
/// Holds shared app settings in plain public fields: the selected play mode, two boot flags, the
/// locale, the current piece's metadata and the name of a data directory. No logic runs here; other
/// code reads and writes these fields directly.
/// </summary>
public class Datas
{
    public enum Mode
    {
        KeyboardPlay,
        GuitarPlay,
        RhythmPlay,
        CodeSequencer,
        MultiTheremin,
        RhythmMachine,
    }

    public Mode mode;
    public bool hasBooted;
    public LocaleManager.LocaleManager.Locale locale;
    public bool isBooted;

    /// <summary>
    /// Metadata for one piece: the file to load, key and scale, tempo, time signature, and which
    /// channels carry melody and chords.
    /// </summary>
    public struct MusicInfo
    {
        public int id;
        public string name;
        public string title;
        public string copyright;
        public string key;
        public string scaleName;
        public float bpm;
        public string fileName;
        public int melodyCh;
        public int timeSignatureNumerator;
        public int timeSignatureDenominator;
        public int chordCh;

        public bool isSample;
    }

    /// <summary>
    /// Starts as a bundled entry marked isSample. Because MusicInfo is a struct, reading this field
    /// gives a copy, so editing that copy leaves the field unchanged.
    /// </summary>
    public MusicInfo musicInfo = new MusicInfo()
    {
        id = 1,
        name = "doraemon_no_uta",
        title = "ドラえもんのうた",
        copyright = "作詞：楠部工＆ばばすすむ\n作曲：菊池俊輔\n歌 : 大杉久美子",
        key = "D",
        scaleName = "Major",
        bpm = 120f,
        fileName = "doraemon_no_uta.mid",
        melodyCh = 4,
        timeSignatureNumerator = 4,
        timeSignatureDenominator = 4,
        chordCh = 16,
        isSample = true
    };

    public string dataDir = "MY_DATA";
}
