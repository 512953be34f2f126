using UnityEngine;

/// <summary>
/// A short shake of the object it sits on, such as a plucked guitar string: Init moves the local
/// position by Perlin noise that dies away over duration, then puts it back exactly where it was.
/// </summary>
public class PerlinNoiseShaker : MonoBehaviour
{
    /// <summary>
    /// Largest offset per local axis at the start of a shake (pixels for a UI string).
    /// </summary>
    [Header("Parameter")]
    public Vector3 amplitude = new Vector3(0f, 4f, 0f);
    public float duration = 0.5f;
    /// <summary>
    /// How fast the noise is walked, in noise units per second.
    /// </summary>
    public float frequency = 30f;

    private bool _isShaking;
    private float _time;
    private Vector3 _basePosition;
    private float _seedX;
    private float _seedY;
    private float _seedZ;

    private void Awake()
    {
        _seedX = Random.Range(0f, 100f);
        _seedY = Random.Range(0f, 100f);
        _seedZ = Random.Range(0f, 100f);
    }

    /// <summary>
    /// 揺れを開始する（揺れている途中なら最初からやり直す）
    /// </summary>
    public void Init()
    {
        // The rest position is taken only when still, so a shake restarted midway does not keep
        // the offset it had reached.
        if (!_isShaking)
        {
            _basePosition = transform.localPosition;
        }

        _isShaking = true;
        _time = 0f;
    }

    private void Update()
    {
        if (!_isShaking) return;

        _time += Time.deltaTime;
        if (_time >= duration)
        {
            StopShake();
            return;
        }

        // Linear decay: full amplitude at the pluck, nothing at the end.
        var decay = 1f - _time / duration;
        var t = _time * frequency;
        var offset = new Vector3(
            (Mathf.PerlinNoise(t, _seedX) * 2f - 1f) * amplitude.x,
            (Mathf.PerlinNoise(t, _seedY) * 2f - 1f) * amplitude.y,
            (Mathf.PerlinNoise(t, _seedZ) * 2f - 1f) * amplitude.z);
        transform.localPosition = _basePosition + offset * decay;
    }

    private void OnDisable()
    {
        // A string hidden midway is put back at rest.
        if (_isShaking) StopShake();
    }

    private void StopShake()
    {
        _isShaking = false;
        transform.localPosition = _basePosition;
    }
}
