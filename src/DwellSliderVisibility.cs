/*
 * Supplies one shared on/off flag that both the circular and bar sliders use to decide whether to
 * show. The flag is registered as their visibility provider before the first scene loads. It is
 * read from Settings.es3 on first access and defaults to shown when the key is absent or loading
 * throws.
 */
using System;
using UnityEngine;

public static class DwellSliderVisibility
{
    /// <summary>
    /// Null means not yet loaded. Reset sets it back to null, so a session run without a domain
    /// reload reads the saved value again.
    /// </summary>
    static bool? _isActive;

    // 起動時に一度だけ実行（SceneLoadより速い）
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void RegisterVisibilityProviders()
    {
        CircleSlider.CircleSlider.VisibilityProvider = () => IsActive;
        // 横スライダーも使うならこれ
        BarSlider.BarSlider.VisibilityProvider = () => IsActive;
    }

    public static bool IsActive
    {
        get
        {
            if (_isActive == null)
            {
                try
                {
                    _isActive = ES3.Load<bool>("IsDwellSliderActive", "Settings.es3", true);
                }
                catch (Exception e)
                {
                    Debug.LogWarning($"Could not load dwell slider visibility: {e.Message}");
                    _isActive = true; // 読み込み失敗時は表示
                }
            }
            return _isActive.Value;
        }
        // Changes only the cached value; nothing here writes it back to the file.
        set => _isActive = value;
    }

    // ドメインリロード無効時のためにリセット
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() => _isActive = null;
}
