/*
 * Drives the mouse cursor from Tobii eye-tracker gaze while tracking is on, smoothing each sample
 * with an exponential filter. Tracking is toggled by the switch button or by Shift plus the
 * configured key, and each toggle swaps the switch icon and plays a sound. The option button shows
 * or hides an options panel, and its visibility also sets head-pose control, the head-pose model
 * and gaze-point printing. While the panel is open, the smoothing buttons pick a factor from
 * filterSmoothingFactors, outline the chosen button and save its index, which Start restores with
 * a default of 2.
 */
using System;
using System.IO;
using System.Linq;
using Panels;
using Tobii.Gaming;
using Tobii.Gaming.Examples.GazePointData;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace TobiiGazePointer
{
    public class TobiiGazePointer : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField]
        private Sprite[] switchIcons;

        [SerializeField]
        private Button switchButton;

        /// <summary>
        /// Indexed by panel visibility converted to 0 or 1.
        /// </summary>
        [SerializeField]
        private Sprite[] optionIcons;

        [SerializeField]
        private Button optionButton;

        [SerializeField]
        private Panel gazeOptionPanel;

        /// <summary>
        /// Parallel to filterSmoothingFactors by index, and each button needs an Outline component.
        /// </summary>
        [SerializeField]
        private Button[] smoothingButtons;

        /// <summary>
        /// Entries 0 and 1 are chosen by panel visibility, 1 also plays for smoothing choices and 2
        /// for tracking toggles, so three are needed.
        /// </summary>
        [SerializeField]
        private AudioClip[] audioClips;

        [SerializeField]
        private HeadPoseController headPoseController;

        [SerializeField]
        private GameObject headPoseModel;

        [SerializeField]
        private PrintGazePosition printGazePosition;
        
        [Header("Parameter")]
        public Key key;

        public bool isKeyEnable = true;

        /// <summary>
        /// Weight given to the previous smoothed point: 0 follows the raw gaze, while 0.95 keeps
        /// 95% of the previous point each frame.
        /// </summary>
        public float[] filterSmoothingFactors =
        {
            0.00f,
            0.65f,
            0.79f,
            0.88f,
            0.95f
        };

        public bool isTrackable;

        private Image _switchButtonImage;

        private Image _optionButtonImage;

        private AudioSource _audioSource;

        private Keyboard _keyboard;

        private bool _hasHistoricPoint;

        /// <summary>
        /// Last smoothed output, seeded with the first sample; it is never reset, so switching
        /// tracking off and on resumes from the old point.
        /// </summary>
        private Vector2 _historicPoint;

        private float _filterSmoothingFactor;

        private void Start()
        {
            _switchButtonImage = switchButton.GetComponent<Image>();
            _optionButtonImage = optionButton.GetComponent<Image>();
            _audioSource = GetComponent<AudioSource>();
            _keyboard = Keyboard.current;

            // ボタンの切り替えアウトラインを無効化
            foreach (var button in smoothingButtons)
                button.GetComponent<Outline>().enabled = false;

            // スムージング種類を復元
            int index;
            try
            {
                index = ES3.Load<int>("filterSmoothingIndex", "Settings.es3");
            }
            catch
            {
                // Index 2 selects 0.79 in the default factors.
                index = 2; // デフォルト値
            }

            _filterSmoothingFactor = filterSmoothingFactors[index];
            smoothingButtons[index].GetComponent<Outline>().enabled = true;

            // ヘッドポーズとのみで連動
            headPoseController.headPoseEnable = gazeOptionPanel.isShowing;
            // Head pose and gaze printing follow the panel's initial visibility.
            headPoseModel.SetActive(gazeOptionPanel.isShowing);

            // gazeポイントのオン・オフ
            printGazePosition.printGazePositionEnable = gazeOptionPanel.isShowing;
        }

        private void Update()
        {
            if (isTrackable)
            {
                var gazePoint = TobiiAPI.GetGazePoint();
                // Only recent samples move the cursor, so a lost gaze leaves the cursor where it
                // was.
                if (gazePoint.IsRecent()) Mouse.current.WarpCursorPosition(Smoothify(gazePoint.Screen));
            }

            // キーボードをトリガーに
            if (_keyboard == null || !isKeyEnable)
                return;

            // Uses release rather than press, so holding the key toggles tracking only once.
            if ((_keyboard.leftShiftKey.isPressed || _keyboard.rightShiftKey.isPressed)
                && _keyboard[key].wasReleasedThisFrame)
                OnStatusChanged();
        }

        // 線形補間でなめらかに動かす
        private Vector3 Smoothify(Vector2 point)
        {
            if (!_hasHistoricPoint)
            {
                _historicPoint = point;
                _hasHistoricPoint = true;
            }

            // Worked example with factor 0.79: previous x 100, new x 200 gives 200 × 0.21 + 100 ×
            // 0.79 = 121.
            var resultPoint = new Vector2(point.x * (1 - _filterSmoothingFactor)
                                          + _historicPoint.x * _filterSmoothingFactor, point.y *
                                          (1 - _filterSmoothingFactor)
                                          + _historicPoint.y * _filterSmoothingFactor);

            _historicPoint = resultPoint;
            return resultPoint;
        }

        /// <summary>
        /// ボタンが押され択ときの処理
        /// </summary>
        /// <param name="button">押されたボタン</param>
        public void OnButtonClicked(Button button)
        {
            // Dispatches on the GameObject name; smoothing buttons match no case and are handled
            // below.
            switch (button.name)
            {
                // スイッチボタン
                case "SwitchButton":
                    OnStatusChanged();
                    break;
                // オプションボタン
                case "OptionButton":
                    gazeOptionPanel.SetVisible(!gazeOptionPanel.isShowing);
                    // Convert.ToInt32 turns the panel's visibility into 0 or 1 for both the icon
                    // and the sound.
                    _optionButtonImage.sprite = optionIcons[Convert.ToInt32(gazeOptionPanel.isShowing)];
                    _audioSource.PlayOneShot(audioClips[Convert.ToInt32(gazeOptionPanel.isShowing)]);

                    // ヘッドポーズとのみで連動
                    headPoseController.headPoseEnable = gazeOptionPanel.isShowing;
                    headPoseModel.SetActive(gazeOptionPanel.isShowing);

                    // gazeポイントのオン・オフ
                    printGazePosition.printGazePositionEnable = gazeOptionPanel.isShowing;
                    break;
            }

            // スムージング調整
            if (!gazeOptionPanel.isShowing || !smoothingButtons.Contains(button))
                return;

            // ボタンの切り替えアウトラインを無効化
            foreach (var btn in smoothingButtons)
                btn.GetComponent<Outline>().enabled = false;

            // 現在アウトラインを有効化
            button.GetComponent<Outline>().enabled = true;
            // Smoothing clicks count only while the panel is showing; the button's array position
            // selects the matching factor.
            var index = Array.IndexOf(smoothingButtons, button);
            _filterSmoothingFactor = filterSmoothingFactors[index];
            _audioSource.PlayOneShot(audioClips[1]);

            // スムージング種類をセーブ
            try
            {
                // The index is saved rather than the factor, so Start looks the factor up in the
                // current array.
                ES3.Save("filterSmoothingIndex", index, "Settings.es3");
            }
            catch (IOException e)
            {
                Debug.LogWarning(e.Message);
            }
        }

        /// <summary>
        /// 状態が切り替わった瞬間
        /// </summary>
        private void OnStatusChanged()
        {
            // The head-pose settings below are re-applied from panel visibility, which this toggle
            // does not change.
            isTrackable = !isTrackable;
            _switchButtonImage.sprite = switchIcons[Convert.ToInt32(isTrackable)];

            // ヘッドポーズとのみで連動
            headPoseController.headPoseEnable = gazeOptionPanel.isShowing;
            headPoseModel.SetActive(gazeOptionPanel.isShowing);

            // gazeポイントのオン・オフ
            printGazePosition.printGazePositionEnable = gazeOptionPanel.isShowing;
            _audioSource.PlayOneShot(audioClips[2]);
        }
    }
}
