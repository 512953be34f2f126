using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CircleSlider
{
    /// <summary>
    /// Clicks the parent Button after the pointer rests on it for dwellTime seconds, showing
    /// progress as the fill of a round child Image. With isLoop it keeps clicking while the
    /// pointer stays.
    /// </summary>
    public class CircleSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// The radial Image that fills. If unset, the first Image on this object or its children.
        /// </summary>
        [Header("Assets")]
        [SerializeField] private Image fillImage;

        [Header("Parameter")]
        public float dwellTime = 1.5f;
        public bool  isLoop;

        private Button _thisBtn;
        private bool _onPointer;
        private float _time;

        /// <summary>
        /// Shared by all instances. When it is set and returns false, a newly enabled slider
        /// deactivates itself.
        /// </summary>
        public static Func<bool> VisibilityProvider { get; set; }

        /// <summary>
        /// Cleared at subsystem registration so a value from an earlier play session does not carry
        /// over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        private static void ResetVisibilityProvider() => VisibilityProvider = null;

        // 複製などによるアクティブ状態の伝播回避用（Awakeは親が切り替わると実行されない可能性があるのでEnableできちんと処理のほうが良い）
        // 可視状態のプロバイダーがnullでなく、現在可視状態でない場合はこのオブジェクト自身を非アクティブにする
        private void OnEnable()
        {
            if (VisibilityProvider != null && !VisibilityProvider())
            {
                gameObject.SetActive(false);
            }
        }

        private void Start()
        {
            _time = 0.0f;
            _thisBtn = GetComponentInParent<Button>();
            if (fillImage == null)
            {
                fillImage = GetComponentInChildren<Image>();
            }
            SetFill();
            _onPointer = false;
            _thisBtn.onClick.AddListener(BtnClicked);
        }

        private void Update()
        {
            // Counting pauses while the button is not interactable, and the elapsed time is kept.
            if (_onPointer && _thisBtn.interactable)
            {
                // Unscaled time keeps the dwell counting when Time.timeScale is 0.
                _time += Time.unscaledDeltaTime;
                SetFill();
                if (_time > dwellTime)
                {
                    // Without isLoop the pointer must leave and enter again before the next click.
                    _onPointer = isLoop;
                    _thisBtn.onClick.Invoke();
                    _time = 0.0f;
                    SetFill();
                }
            }
        }

        private void BtnClicked()
        {
            _onPointer = isLoop;
            _time = 0.0f;
            SetFill();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _onPointer = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _onPointer = false;
            _time = 0.0f;
            SetFill();   //円の塗りもリセット
        }

        //Inspector上で非有効化されたときはFalseにしておく
        private void OnDisable()
        {
            _onPointer = false;
            _time = 0.0f;
            SetFill();
        }

        /// <summary>
        /// 経過時間を円の塗り（0～1）に反映
        /// </summary>
        private void SetFill()
        {
            // OnDisable can run before Start has found the image.
            if (fillImage == null) return;

            // Full when the click fires; dwellTime 0 shows nothing.
            fillImage.fillAmount = dwellTime > 0f ? Mathf.Clamp01(_time / dwellTime) : 0f;
        }
    }
}
