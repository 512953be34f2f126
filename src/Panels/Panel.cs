using System;
using DG.Tweening;
using UnityEngine;

namespace Panels
{
    /// <summary>
    /// Shows and hides its object with a short CanvasGroup fade. isShowing changes at once; the
    /// object is activated before a show and deactivated after a hide, and onDidShow / onDidHide
    /// fire when the fade has ended.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class Panel : MonoBehaviour
    {
        [Header("Parameter")]
        public float fadeDuration = 0.25f;

        /// <summary>
        /// Fired when a show fade has ended. The panel passes itself.
        /// </summary>
        public event Action<Panel> onDidShow;

        /// <summary>
        /// Fired when a hide fade has ended and the object has been deactivated.
        /// </summary>
        public event Action<Panel> onDidHide;

        /// <summary>
        /// The state asked for by the last SetVisible, set before the fade starts. Until the first
        /// call it follows the object's own active state, so a panel placed inactive starts hidden.
        /// </summary>
        public bool isShowing => _isShowing ?? gameObject.activeSelf;

        private bool? _isShowing;
        private CanvasGroup _canvasGroup;
        private Tween _fadeTween;

        #region Visibility

        /// <summary>
        /// パネルの表示・非表示をフェードで切り替える
        /// </summary>
        /// <param name="visible">true = 表示、false = 非表示</param>
        public void SetVisible(bool visible)
        {
            _isShowing = visible;

            // The object may still be inactive, so Awake has not run; the group is found here.
            if (_canvasGroup == null)
            {
                _canvasGroup = GetComponent<CanvasGroup>();
                if (_canvasGroup == null) _canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }

            // A new call replaces a fade still running; the replaced fade fires no event.
            _fadeTween?.Kill();

            if (visible)
            {
                // A hidden panel starts transparent so that it fades in from nothing.
                if (!gameObject.activeSelf)
                {
                    _canvasGroup.alpha = 0f;
                    gameObject.SetActive(true);
                }

                _fadeTween = _canvasGroup.DOFade(1f, fadeDuration).SetLink(gameObject).OnComplete(() =>
                {
                    _fadeTween = null;
                    onDidShow?.Invoke(this);
                });
            }
            else
            {
                _fadeTween = _canvasGroup.DOFade(0f, fadeDuration).SetLink(gameObject).OnComplete(() =>
                {
                    _fadeTween = null;
                    gameObject.SetActive(false);
                    onDidHide?.Invoke(this);
                });
            }
        }

        #endregion

        private void OnDestroy()
        {
            _fadeTween?.Kill();
        }
    }
}
