/*
 * Watches for Shift plus one of three configurable keys and toggles three aids: a screenshot
 * request raised as a GameEvent, a mouse trail object and cursor visibility. Each toggle plays a
 * sound chosen by the new state. TakeScreenshot is the public entry that writes a PNG into a
 * Screenshots folder under a given directory.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

namespace HelpSystem {
    /// <summary>
    /// ショートカットを管理するクラス
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class ShortcutManager : MonoBehaviour {

        [Header("Assets")]
        [SerializeField] private AudioClip[] audioClips;
        [SerializeField] private AudioClip shotAudioClip;
        [SerializeField] private ScriptableEvent.GameEvent screenshot;
        [SerializeField] private GameObject mouseLineDrawer;

        [Header("Parameter")]
        public Key printScreenKey;
        public Key gazeLineKey;
        public Key corsorChangeKey;
        public bool isKeyEnable = true;
        private AudioSource _audioSource;
        private bool _isMouseLineDraw;
        public bool isCursorVisible = true;



        private void Start() {
            _audioSource = GetComponent<AudioSource>();
            mouseLineDrawer.SetActive(false);
        }

        private void Update() {
            if (!isKeyEnable) {
                return;
            }

            var keyboard = Keyboard.current;

            if (keyboard == null) {
                return;
            }

            bool shiftKeyDown = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed;

            // The three checks are independent, so releasing several of the keys in one frame with
            // Shift held triggers each of them.
            if (shiftKeyDown && keyboard[printScreenKey].wasReleasedThisFrame) {
                OnScreenshoted();
            }

            if (shiftKeyDown && keyboard[gazeLineKey].wasReleasedThisFrame) {
                _isMouseLineDraw = !_isMouseLineDraw;
                OnMouseLineDrawered(_isMouseLineDraw);
            }

            if (shiftKeyDown && keyboard[corsorChangeKey].wasReleasedThisFrame) {
                isCursorVisible = !isCursorVisible;
                OnCursorVisibleChanged(isCursorVisible);
            }
        }

        /// <summary>
        /// スクリーンショットを撮影する
        /// </summary>
        private void OnScreenshoted() {
            _audioSource.PlayOneShot(shotAudioClip);
            // No capture happens here; saving the image is left to listeners of the screenshot
            // event.
            screenshot.Raise();
        }

        /// <summary>
        /// マウスに線を描く
        /// </summary>
        private void OnMouseLineDrawered(bool value) {
            _audioSource.PlayOneShot(audioClips[Convert.ToInt32(value)]);
            mouseLineDrawer.SetActive(value);
        }

        /// <summary>
        /// カーソルの表示 / 非表示を切り替える
        /// </summary>
        public void OnCursorVisibleChanged(bool value) {
            _audioSource.PlayOneShot(audioClips[Convert.ToInt32(value)]);
            Cursor.visible = value;
            isCursorVisible = value;
        }

        /// <summary>
        /// スクリーンショットを撮る
        /// </summary>
        public void TakeScreenshot(string dirName, string fileName) {
            // Resolved relative to the folder above Application.dataPath. For example, dirName
            // "Out" and fileName "A" give .../Out/Screenshots/A.png.
            var dirPath = $"{Application.dataPath}/../{dirName}/Screenshots";

            // ディレクトリが存在しなければ作る
            if (!Directory.Exists(dirPath)) {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(dirPath);
            }

            // スクリーンショットを保存
            ScreenCapture.CaptureScreenshot($"{dirPath}/{fileName}.png");
        }
    }
}
