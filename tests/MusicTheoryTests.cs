/*
 * Checks the music-theory helpers against hand-worked MIDI numbers. ScaleGenerator builds and
 * names a scale's chords; ChordGenerator builds, voice-leads, inverts, transposes and names them;
 * Functions holds numeric and list helpers. Refused input is checked both by the empty or fallback
 * result and by the warning in the shared Log.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class MusicTheoryTests : GameTest
{
    [Fact]
    public void ScaleGeneratorGivesTheSevenChordsOfCMajor()
    {
        var chords = new ScaleGenerator().Generate("C", 4, "Major");

        Assert.Equal(7, chords.Count);
        // Degree six of C major from octave 4 (C4 = 60): A, C, E stacked in thirds gives 69, 72,
        // 76.
        Assert.Equal(new[] { 69, 72, 76 }, chords[5].notes);
        Assert.Equal("Am", chords[5].chordName);
        Assert.Equal(new[] { 60, 64, 67 }, chords[0].notes);
        // The chord's own minor third and fifth are no tensions.
        Assert.Equal("Bdim", chords[6].chordName);
        // With a chord size of 4 the seventh degree gains its minor seventh, so the name changes
        // from Bdim to Bm7b5.
        Assert.Equal("Bm7b5", new ScaleGenerator().Generate("C", 4, "Major", 4)[6].chordName);
        Assert.Equal("Caug", new ScaleGenerator().Generate("C", 4, "WholeTone")[0].chordName);
    }

    [Fact]
    public void ScaleGeneratorRefusesAnUnknownScaleOrTooSmallChord()
    {
        var generator = new ScaleGenerator();

        Assert.Empty(generator.Generate("C", 4, "NoSuchScale"));
        Assert.Contains(Log, l => l.Contains("Unknown scale: NoSuchScale"));
        // A chord size of 1 returns no chords at all.
        Assert.Empty(generator.Generate("C", 4, "Major", 1));
    }

    [Fact]
    public void ChordGeneratorBuildsChordsAndFallsBackToTheRootForAnUnknownType()
    {
        var generator = new ChordGenerator();

        Assert.Equal(new[] { 62, 65, 69, 72 }, generator.GetToneNos("D", 4, "m7"));
        // An unknown type yields only the root, 62, and its name is logged.
        Assert.Equal(new[] { 62 }, generator.GetToneNos("D", 4, "NoSuchType"));
        Assert.Contains(Log, l => l.Contains("NoSuchType"));
    }

    [Fact]
    public void VoiceLeadingKeepsTheNextChordCloseToThePreviousOne()
    {
        var generator = new ChordGenerator();

        var alone = generator.GetToneNosWithVoiceLeading("F", 4, "Major", null);
        var led = generator.GetToneNosWithVoiceLeading("F", 4, "Major", new[] { 60, 64, 67 });

        Assert.Equal(new[] { 65, 69, 72 }, alone);
        Assert.Equal(3, led.Length);
        // 191 is the C chord's sum (60 + 64 + 67); the lone F chord sums 206, so the led voicing
        // must sum lower.
        Assert.True(led.Sum(n => n) - 191 < alone.Sum(n => n) - 191, "led voicing lies nearer the C chord");
        // Pitch classes 5, 9 and 0 are F, A and C, so voice leading only moves notes between
        // octaves.
        Assert.All(led, n => Assert.Contains(n % 12, new[] { 5, 9, 0 }));
    }

    [Fact]
    public void InvertTransposeAndNamesFollowTheNotes()
    {
        var generator = new ChordGenerator();

        Assert.Equal(new[] { 64, 67, 72 }, generator.Invert(new[] { 60, 64, 67 }, 1));
        // The unsorted C chord, inverted three times, ends as C, E, G an octave up.
        Assert.Equal(new[] { 72, 76, 79 }, generator.Invert(new[] { 67, 60, 64 }, 3));
        var (notes, name) = generator.Transpose(new[] { 60, 64, 67 }, 3);
        Assert.Equal(new[] { 63, 67, 70 }, notes);
        Assert.Equal("D#", name);
        // -1 wraps around to pitch class 11.
        Assert.Equal("B", generator.GetToneName(-1));
        Assert.Equal(4, generator.GetOctaveNo(60));
        Assert.Equal(3, generator.GetOctaveNo(59));
    }

    [Fact]
    public void FunctionsHelpersComputeMaximaMediansWeightsAndDecibels()
    {
        Assert.Equal(new List<int> { 1, 2 }, Functions.MaxFloatIndexs(1f, 3f, 3f));
        Assert.Equal(2.0, Functions.FindMedian(new List<int> { 3, 1, 2 }));
        Assert.Equal(2.5, Functions.FindMedian(new List<int> { 4, 1, 3, 2 }));
        // With no weights the index is -1; with one non-zero weight only its index can be drawn.
        Assert.Equal(-1, Functions.GetWeightedRandomIndex());
        Assert.Equal(1, Functions.GetWeightedRandomIndex(0, 5, 0));
        // 20·log10(0.5) ≈ -6.02; silence is floored at -80 dB.
        Assert.Equal(-6.02f, Functions.ConvertVolume2dB(0.5f), 2);
        Assert.Equal(-80f, Functions.ConvertVolume2dB(0f));
        Assert.Equal(0.5f, Functions.ConvertDB2Volume(-6.0206f), 3);
        Assert.Equal(1f, Functions.ConvertDB2Volume(12f));

        GameObject a = new GameObject("A"), b = new GameObject("B");
        Assert.Equal(1, Functions.SearchIndexInList2D(new List<List<GameObject>> { new List<GameObject> { a }, new List<GameObject> { b } }, b));
        Assert.Equal(-1, Functions.SearchIndexInList2D(new List<List<GameObject>> { new List<GameObject> { a } }, b));
    }
}
