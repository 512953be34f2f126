using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Scene change with a fade: the screen cover fades in over interval seconds, the scene is loaded,
/// and the cover fades out again over the same time. The directors look for an object named
/// "FadeManager" and then use Instance.
/// </summary>
public class FadeManager : MonoBehaviour
{
    /// <summary>
    /// Full-screen cover (a black Image under a CanvasGroup). Without one only the timing runs.
    /// </summary>
    [Header("Assets")]
    [SerializeField] private CanvasGroup fadeCanvasGroup;

    /// <summary>
    /// Float steps of 1/60 s add up to a hair under one second after 60 frames; this much is
    /// treated as done.
    /// </summary>
    private const float TimeEpsilon = 0.0001f;

    private static FadeManager _instance;
    private bool _isFading;

    /// <summary>
    /// The first FadeManager found. It is kept across scene loads once it has woken.
    /// </summary>
    public static FadeManager Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindAnyObjectByType<FadeManager>();
            }

            return _instance;
        }
    }

    private void Awake()
    {
        // The first one wins; a copy from a reloaded scene removes itself.
        if (_instance != null && _instance != this)
        {
            Destroy(gameObject);
            return;
        }

        _instance = this;

        // A root object keeps itself; under the system root it is kept with that root.
        if (transform.parent == null)
        {
            DontDestroyOnLoad(gameObject);
        }

        SetCover(0f, false);
    }

    private void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    #region Scene

    /// <summary>
    /// フェードアウトしてシーンを読み込み、フェードインする
    /// </summary>
    /// <param name="sceneName">読み込むシーン名</param>
    /// <param name="interval">フェードアウト・フェードインそれぞれの時間（秒）</param>
    public void LoadScene(string sceneName, float interval)
    {
        // A second request during a fade is ignored, so a double click loads only once.
        if (_isFading) return;

        StartCoroutine(TransScene(sceneName, interval));
    }

    private IEnumerator TransScene(string sceneName, float interval)
    {
        _isFading = true;

        // 暗転：the cover blocks clicks while it is up.
        SetCover(0f, true);
        var time = 0f;
        while (time < interval - TimeEpsilon)
        {
            // Unscaled, so a paused game (timeScale 0) still changes scene.
            time += Time.unscaledDeltaTime;
            SetCover(Mathf.Clamp01(time / interval), true);
            yield return null;
        }
        SetCover(1f, true);

        // The scene is swapped at the end of this frame; the wait lets the new scene be built.
        SceneManager.LoadScene(sceneName);
        yield return null;

        // 明転
        time = 0f;
        while (time < interval - TimeEpsilon)
        {
            time += Time.unscaledDeltaTime;
            SetCover(1f - Mathf.Clamp01(time / interval), true);
            yield return null;
        }
        SetCover(0f, false);

        _isFading = false;
    }

    private void SetCover(float alpha, bool blocksRaycasts)
    {
        if (fadeCanvasGroup == null) return;

        fadeCanvasGroup.alpha = alpha;
        fadeCanvasGroup.blocksRaycasts = blocksRaycasts;
        fadeCanvasGroup.interactable = false;
    }

    #endregion
}
