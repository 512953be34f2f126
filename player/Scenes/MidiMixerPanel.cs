using MidiMixer;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public static partial class SceneCompositions
{
    /// <summary>The MIDI mixer's tracks: the song (MIDI file player) and the keyboard (MIDI stream player).</summary>
    private static readonly string[] MidiMixerTracks = { "Song", "Keyboard" };

    /// <summary>
    /// The MIDI mixer asset: a group for each track, and the exposed parameters the strips set in
    /// dB, named as MidiVolume.typeOfMixer ("Master", "Song", "Keyboard").
    /// </summary>
    public static AudioMixer MidiMixer => Compose.Asset("MidiMixer", () => new AudioMixer("MidiMixer", MidiMixerTracks));

    /// <summary>
    /// The MIDI mixer panel (for the keyboard scene, which slides it in and out by Items): a master
    /// strip with the output level meter, and a strip for each track with its volume slider, its
    /// up/down buttons, its value and its level meter reading the track's source. The strips are
    /// named "{Track}Strip", their sliders "{Track}VolumeSlider".
    /// </summary>
    public static GameObject ComposeMidiMixerPanel(Transform parent)
    {
        var mixer = MidiMixer;
        var panel = Compose.Image("MidiMixerPanel", parent, 0, 0, 620, 700).gameObject;
        Compose.Text("TitleText", panel.transform, "MIDI Mixer", 0, 315, 580, 50);

        var master = MidiMixerStrip(panel.transform, "Master", -200, mixer, out var masterL, out var masterR);
        var level = master.AddComponent<MasterLevel>();
        level.materialL = masterL.material = new Material(Shader.Find("UI/VUMeter"));
        level.materialR = masterR.material = new Material(Shader.Find("UI/VUMeter"));

        for (int i = 0; i < MidiMixerTracks.Length; i++)
        {
            var track = MidiMixerTracks[i];
            var strip = MidiMixerStrip(panel.transform, track, i * 200, mixer, out var meterL, out var meterR);
            // The track's sound comes out of this source, routed to its group of the mixer.
            var source = strip.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.outputAudioMixerGroup = mixer.FindMatchingGroups(track)[0];
            strip.AddComponent<TrackLevel>()
                .Set("vuMeterImageL", meterL).Set("vuMeterImageR", meterR)
                .Set("audioMixer", mixer).Set("volumeSlider", strip.GetComponent<MidiVolume>().Get("volumeSlider"))
                .Set("audioSource", source).Set("typeOfMixer", track);
        }
        return panel;
    }

    /// <summary>One strip: name, slider, value, up/down buttons and a two-channel meter, with its MidiVolume.</summary>
    private static GameObject MidiMixerStrip(Transform panel, string track, float x, AudioMixer mixer, out Image meterL, out Image meterR)
    {
        var strip = Compose.UI(track + "Strip", panel, x, -20, 180, 620);
        var volume = strip.AddComponent<MidiVolume>();
        Compose.Text("TrackNameText", strip.transform, track, 0, 280, 180, 40);
        var slider = Compose.Slider(track + "VolumeSlider", strip.transform, 0, 1, 0, -40, 20, 40, 400);
        slider.direction = Slider.Direction.BottomToTop;
        var text = Compose.Text("VolumeText", strip.transform, "", 0, 240, 180, 40);
        Compose.Button("VolumeUpButton", strip.transform, volume.OnButtonClicked, 0, -220, 80, 50, "+");
        Compose.Button("VolumeDownButton", strip.transform, volume.OnButtonClicked, 0, -280, 80, 50, "-");
        meterL = MidiMixerMeter(strip.transform, "VUMeterL", 30);
        meterR = MidiMixerMeter(strip.transform, "VUMeterR", 60);
        volume.Set("volumeSlider", slider).Set("volumeText", text).Set("audioMixer", mixer);
        volume.typeOfMixer = track;
        return strip;
    }

    private static Image MidiMixerMeter(Transform strip, string name, float x)
    {
        var meter = Compose.Image(name, strip, x, 20, 20, 400);
        meter.type = Image.Type.Filled;
        meter.fillMethod = Image.FillMethod.Vertical;
        meter.raycastTarget = false;
        return meter;
    }
}
