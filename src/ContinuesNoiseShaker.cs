using UnityEngine;

/// <summary>
/// A continuous Perlin-noise shake, switched by ShakeOn / ShakeOff. It only computes offsets;
/// VisualShakeApplier adds them to the pose each frame. While off both offsets are zero.
/// </summary>
[DisallowMultipleComponent]
public class ContinuesNoiseShaker : MonoBehaviour
{
    /// <summary>
    /// Largest position offset per local axis.
    /// </summary>
    [Header("Parameter")]
    public Vector3 positionAmplitude = new Vector3(0.03f, 0.03f, 0.03f);
    /// <summary>
    /// Largest rotation offset per local axis, in degrees.
    /// </summary>
    public Vector3 rotationAmplitude = new Vector3(2f, 2f, 2f);
    /// <summary>
    /// How fast the noise is walked, in noise units per second.
    /// </summary>
    public float frequency = 12f;

    public Vector3 PositionOffsetLocal { get; private set; }
    public Vector3 RotationOffsetEulerLocal { get; private set; }

    private bool _isShaking;
    /// <summary>
    /// One noise row per channel (3 position + 3 rotation), so the axes move independently and
    /// two shakers do not move alike.
    /// </summary>
    private readonly float[] _seeds = new float[6];

    private void Awake()
    {
        for (var i = 0; i < _seeds.Length; i++)
        {
            _seeds[i] = Random.Range(0f, 100f);
        }
    }

    #region Shake

    public void ShakeOn()
    {
        _isShaking = true;
        UpdateOffsets();
    }

    public void ShakeOff()
    {
        _isShaking = false;
        PositionOffsetLocal = Vector3.zero;
        RotationOffsetEulerLocal = Vector3.zero;
    }

    #endregion

    private void Update()
    {
        UpdateOffsets();
    }

    private void OnDisable()
    {
        ShakeOff();
    }

    private void UpdateOffsets()
    {
        if (!_isShaking) return;

        var t = Time.time * frequency;
        PositionOffsetLocal = Vector3.Scale(positionAmplitude, new Vector3(Noise(0, t), Noise(1, t), Noise(2, t)));
        RotationOffsetEulerLocal = Vector3.Scale(rotationAmplitude, new Vector3(Noise(3, t), Noise(4, t), Noise(5, t)));
    }

    /// <summary>
    /// Perlin noise of one channel moved from 0..1 to -1..1.
    /// </summary>
    private float Noise(int channel, float t)
    {
        return Mathf.PerlinNoise(t, _seeds[channel]) * 2f - 1f;
    }
}
