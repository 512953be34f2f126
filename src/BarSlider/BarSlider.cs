/*
 * Fills a slider while the pointer hovers over the parent button, and clicks that button
 * automatically once the hover has lasted longer than dwellTime. Pointer enter and exit events set
 * a hover flag, and Update advances the timer. Both automatic and manual clicks go through the
 * button's onClick, which reaches BtnClicked and resets the timer. Time is unscaled, so a
 * timeScale of zero does not stop the fill. With isLoop set, a click repeats every dwellTime while
 * the pointer stays over the button.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BarSlider
{
    public class BarSlider : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Header("Parameter")]
        public float dwellTime = 1.5f;
        public bool  isLoop;
        
        private Slider _thisSlider;
        private Button _thisBtn;
        private bool _onPointer;
        private float _time;

        /// <summary>
        /// Shared by all instances. When it is set and returns false, enabling an instance
        /// deactivates it at once.
        /// </summary>
        public static Func<bool> VisibilityProvider { get; set; }

        /// <summary>
        /// Clears the static before the scene loads so a provider from an earlier play session
        /// cannot carry over.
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
            _thisSlider = GetComponentInChildren<Slider>();
            _thisSlider.value = _time;
            _onPointer = false;
            _thisBtn.onClick.AddListener(BtnClicked);
            // The slider is full exactly when the click fires. For example, with dwellTime 1.5,
            // hovering for 0.75 seconds shows it half filled.
            _thisSlider.maxValue = dwellTime;
        }

        private void Update()
        {
            // A non-interactable button pauses the fill at its current value without resetting it.
            if (_onPointer && _thisBtn.interactable)
            {
                _time += Time.unscaledDeltaTime;
                _thisSlider.value = _time;
                if (_time > dwellTime)
                {
                    // When isLoop is false, the hover is cleared so only one click fires per
                    // entry, and the pointer must leave and re-enter. The Invoke below also
                    // reaches BtnClicked through the listener.
                    _onPointer = isLoop;
                    _thisBtn.onClick.Invoke();
                    _time = 0.0f;
                    _thisSlider.value = _time;
                }
            }
        }

        private void BtnClicked()
        {
            _onPointer = isLoop;
            _time = 0.0f;
            _thisSlider.value = _time;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _onPointer = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _onPointer = false;
            _time = 0.0f;
            _thisSlider.value = _time;   //sliderの値もリセット
        }

        //Inspector上で非有効化されたときはFalseにしておく
        private void OnDisable()
        {
            _onPointer = false;
            _time = 0.0f;
            // The slider can still be null here, because OnEnable may deactivate the object before
            // Start has run.
            if (_thisSlider != null)
            {
                _thisSlider.value = _time;
            }
        }
    }
}
