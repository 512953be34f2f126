/*
 * Lets the user drag a chord button across a flat plane at a fixed height and plays its chord from
 * pointer events. Drag events only compute a target: OnBeginDrag captures the plane and grab
 * offset, OnDrag projects the pointer onto that plane and clamps it to the boundary panel's screen
 * rectangle, and FixedUpdate steers the Rigidbody toward the target with acceleration forces, so
 * collisions push other bodies. Hover and press start and stop the chord through the
 * MidiStreamManager and toggle the visual shaker. Hovering also reports this button and the
 * pointer position to the delete and edit panels. Scrolling resizes the button on X and Z.
 */
using DG.Tweening;
using MidiPlayerTK;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ChordSequencer
{
    /// <summary>
    /// Rigidbody による FixedUpdate 移動で、他オブジェクトを押すように動く
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(Rigidbody))]
    public class SequenceButton : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IScrollHandler
    {
        // -----------------------
        // Inspector
        // -----------------------
        [Header("Refs")] [SerializeField] private TextMeshProUGUI chordNameText;

        [Header("Drag Physics")] [SerializeField]
        private float followStrength = 120f; // 目標へ寄せる力

        [SerializeField] private float damping = 18f; // 速度減衰（大きいほど止まりやすい）
        [SerializeField] private float maxSpeed = 20f; // 速度上限（暴れ防止）
        [SerializeField] private bool freezeY = true; // Yを固定してXZ移動

        [Header("UI Boundary (Panel)")] [SerializeField]
        private Camera uiCamera;

        /// <summary>
        /// Screen pixels added to each half-size of the button when ClampWorldByPanel shrinks the
        /// allowed rectangle.
        /// </summary>
        [SerializeField] private float extraPadding;

        [Header("Visual (Shake target)")] [SerializeField]
        private ContinuesNoiseShaker visualShaker;

        /// <summary>
        /// Each scroll step changes the scale by 1 / this value, so 50 gives 0.02 per step.
        /// </summary>
        [Header("Scale")] [SerializeField] private float mouseScrollValueRatio = 50f;
        /// <summary>
        /// Current X and Z scale, kept at 0.2 or more by SetScale and OnScroll.
        /// </summary>
        private float _mouseScrollValue = 1f;

        /// <summary>
        /// SequenceSpawner sets this to the button's index in the sorted chord order.
        /// </summary>
        public int id;
        public int[] notes;
        public string chordName;

        private Camera _cam;
        private Rigidbody _rb;
        private Collider _col;

        // Drag state
        private Plane _dragPlane; // y固定のXZ平面
        private float _fixedY;
        private Vector3 _dragOffsetWorld; // ピック位置ズレ補正
        private bool _dragging;
        private Vector3 _targetWorld; // 目標位置（クランプ後）

        private Items _items = null;
        private MidiStreamManager _midiStreamManager = null;
        private SoundFontManager _soundFontManager = null;
        private RectTransform _boundaryPanel = null;

        private DeletePanel _deletePanel = null;
        private EditPanel _editPanel = null;

        private void Awake()
        {
            // Cached here, and looked up again in OnBeginDrag if it is null at that point.
            _cam = Camera.main;
            _rb = GetComponent<Rigidbody>();
            _col = GetComponent<Collider>();
            // Including inactive objects finds the panels even when they are hidden at startup.
            _deletePanel = FindAnyObjectByType<DeletePanel>(FindObjectsInactive.Include);
            _editPanel = FindAnyObjectByType<EditPanel>(FindObjectsInactive.Include);

            // 推す挙動向け：補間+継続的衝突検知
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;

            // 高さ固定（見た目の上下ブレ防止）
            if (freezeY)
            {
                // With Y position and X/Z rotation frozen, the body can only slide on XZ and turn
                // around Y.
                _rb.constraints |= RigidbodyConstraints.FreezePositionY;
                _rb.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }

            // This is the starting value; OnBeginDrag reads the height again on every new drag.
            _fixedY = transform.position.y;
            _targetWorld = transform.position;
        }

        /// <summary>
        /// Pointer handlers use these fields without null checks, so this must run before the first
        /// pointer event; SequenceSpawner calls it right after instantiating.
        /// </summary>
        public void SetReferences(Items items, SoundFontManager soundFontManager,
            MidiStreamManager midiStreamManager, RectTransform boundaryPanel)
        {
            _items = items;
            _midiStreamManager = midiStreamManager;
            _soundFontManager = soundFontManager;
            _boundaryPanel = boundaryPanel;
        }


        /// <summary>
        /// Returns the stored array reference itself together with the chord name.
        /// </summary>
        public (int[], string) GetChord()
        {
            return (notes, chordName);
        }

        public void SetChord(int[] newNotes, string newChordName)
        {
            notes = newNotes;
            SetChordName(newChordName);
        }

        public void SetChordName(string newChordName)
        {
            if (chordNameText != null)
            {
                chordNameText.text = newChordName;
            }

            chordName = newChordName;
        }

        /// <summary>
        /// Unlike OnScroll, this writes the given scale unchanged, and only the tracked scroll
        /// value is clamped to 0.2 or more.
        /// </summary>
        public void SetScale(Vector3 scale)
        {
            transform.localScale = scale;
            _mouseScrollValue = Mathf.Max(0.2f, scale.x);
        }

        /// <summary>
        /// Spring-damper step: with target 1 unit ahead on X, velocity 2 on X, followStrength 120
        /// and damping 18, the acceleration is 120 − 36 = 84 on X, and it falls as the body nears
        /// the target and slows.
        /// </summary>
        private void FixedUpdate()
        {
            if (!_dragging)
            {
                return;
            }

            // 現在位置と目標位置（pos=現在、targetWorld=目標）
            Vector3 pos = _rb.position;
            Vector3 vel = _rb.linearVelocity;

            // 目標へ向かう差分
            Vector3 delta = _targetWorld - pos;

            // Y固定なら差分から消す（保険）
            if (freezeY)
            {
                delta.y = 0f;
                vel.y = 0f;
            }

            // 寄せる力 - 速度減衰
            Vector3 force = delta * followStrength - vel * damping;

            // 質量に関係ない移動感（指で押してる感）
            _rb.AddForce(force, ForceMode.Acceleration);

            // 速度上限
            Vector3 v = _rb.linearVelocity;

            if (freezeY)
            {
                v.y = 0f;
            }

            // For example, v = (30, 0, 40) has speed 50; with maxSpeed 20 it is scaled to (12, 0,
            // 16), keeping the direction.
            float sp = v.magnitude;
            if (sp > maxSpeed)
            {
                v = (v / sp) * maxSpeed;

                if (freezeY)
                {
                    v.y = 0f;
                }

                // Velocity is only written back when it is over the limit, so slower motion is
                // left to the physics step.
                _rb.linearVelocity = v;
            }
        }

        // -----------------------
        // Drag helpers
        // -----------------------
        private bool TryScreenToXZ(Vector2 screenPos, out Vector3 worldPoint)
        {
            // Uses the _dragPlane that OnBeginDrag builds, so this is only meaningful once a drag
            // has begun.
            Ray ray = _cam.ScreenPointToRay(screenPos);
            if (_dragPlane.Raycast(ray, out float dist))
            {
                worldPoint = ray.GetPoint(dist);

                // 平面上になるように固定Yへ
                worldPoint.y = _fixedY;
                return true;
            }

            worldPoint = default;
            return false;
        }

        // Panelの範囲に入るようスクリーン座標をクランプして、XZに戻す 
        private Vector3 ClampWorldByPanel(Vector3 worldPos)
        {
            if (_boundaryPanel == null)
            {
                return worldPos;
            }

            // パネルの四隅(ワールド) -> スクリーン座標
            Vector3[] c = new Vector3[4];
            // GetWorldCorners fills the corners in the order bottom-left, top-left, top-right,
            // bottom-right, so c[0] and c[2] span the panel.
            _boundaryPanel.GetWorldCorners(c);

            // uiCamera: Overlay中心の座標；RectTransformUtility.WorldToScreenPoint(Camera camera, Vector3 world) を使う
            Vector2 sMin = RectTransformUtility.WorldToScreenPoint(uiCamera, c[0]);
            Vector2 sMax = RectTransformUtility.WorldToScreenPoint(uiCamera, c[2]);

            float minX = Mathf.Min(sMin.x, sMax.x);
            float maxX = Mathf.Max(sMin.x, sMax.x);
            float minY = Mathf.Min(sMin.y, sMax.y);
            float maxY = Mathf.Max(sMin.y, sMax.y);

            // ボタンの“見た目サイズ”分だけ余白を付ける（Colliderのbounds半サイズをスクリーンに概算）
            Bounds b = _col.bounds;
            // Projects the collider's X and Z extents to screen pixels to estimate the button's
            // half width and half height, so the whole button, not just its centre, stays inside
            // the panel.
            Vector3 sCenter = _cam.WorldToScreenPoint(b.center);
            Vector3 sRight = _cam.WorldToScreenPoint(b.center + new Vector3(b.extents.x, 0, 0));
            Vector3 sUp = _cam.WorldToScreenPoint(b.center + new Vector3(0, 0, b.extents.z));
            float halfW = Mathf.Abs(sRight.x - sCenter.x) + extraPadding;
            float halfH = Mathf.Abs(sUp.y - sCenter.y) + extraPadding;

            // クランプ
            Vector3 s = _cam.WorldToScreenPoint(worldPos);
            // The pointer target is clamped in screen space and then cast back onto the drag
            // plane, so the limit follows the panel as the camera sees it.
            s.x = Mathf.Clamp(s.x, minX + halfW, maxX - halfW);
            s.y = Mathf.Clamp(s.y, minY + halfH, maxY - halfH);

            // 戻す
            if (TryScreenToXZ(s, out Vector3 clampedWorld))
            {
                return clampedWorld;
            }

            // If the clamped point does not hit the plane, the unclamped position is used.
            return worldPos;
        }

        // -----------------------
        // Pointer events
        // -----------------------
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_cam == null)
            {
                _cam = Camera.main;
            }

            // _fixedY is read again here, so each drag uses the button's current height for its
            // plane.
            _dragging = true;
            _fixedY = transform.position.y;

            // 高さ固定のXZ平面（指の高さなし
            _dragPlane = new Plane(Vector3.up, new Vector3(0, _fixedY, 0));

            // ドラッグ開始時の「つかんだ位置」と「オブジェクト中心」のズレを保持
            if (TryScreenToXZ(eventData.position, out Vector3 world))
            {
                // The offset keeps the grabbed point under the pointer, so the button does not
                // snap its centre to the cursor.
                _dragOffsetWorld = transform.position - world;
                _dragOffsetWorld.y = 0f;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            if (!TryScreenToXZ(eventData.position, out Vector3 desired))
            {
                return;
            }

            // Re-pinning Y keeps the target on the plane after the offset is added.
            desired += _dragOffsetWorld;
            desired.y = _fixedY;

            // Panelの範囲に収める
            Vector3 clamped = ClampWorldByPanel(desired);

            // 目標へ（移動はFixedUpdateで物理で実行）
            _targetWorld = clamped;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // FixedUpdate stops applying force here, and no code here zeroes the velocity, so the
            // body coasts until the physics engine slows it.
            _dragging = false;
        }

        

        public void OnScroll(PointerEventData eventData)
        {
            if (Mouse.current == null)
            {
                return;
            }

            var scroll = Mouse.current.scroll.ReadValue();
            // normalized makes every scroll event a step of about one unit, whatever its size: an
            // upward step with ratio 50 adds 0.02.
            _mouseScrollValue += scroll.normalized.y / mouseScrollValueRatio;
            _mouseScrollValue = Mathf.Max(0.2f, _mouseScrollValue);

            // Y scale stays 1; only the footprint on the XZ plane grows or shrinks.
            transform.localScale = new Vector3(_mouseScrollValue, 1f, _mouseScrollValue);
        }


        private void PlayChord()
        {
            _midiStreamManager.PlayChord(notes, _midiStreamManager.streamChannel);
        }

        private void StopChord()
        {
            _midiStreamManager.StopChord();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hover plays the chord only when click-only mode is off and a sound font is loaded.
            if (!_items.isClickOnlyPlayable && _soundFontManager.GetIsSoundFontLoaded())
            {
                PlayChord();

                if (visualShaker != null)
                {
                    visualShaker.ShakeOn();
                }
            }

            // Unlike playback, the delete and edit panels are told about every hover.
            if (_deletePanel != null)
            {
                _deletePanel.OnSequencePointerEntered(this, eventData.position);
            }

            if (_editPanel != null)
            {
                _editPanel.OnSequencePointerEntered(this, eventData.position);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Stopping also needs GetMptkEvent() to return a value, which is not required for
            // playing.
            if (!_items.isClickOnlyPlayable && _soundFontManager.GetIsSoundFontLoaded() &&
                _midiStreamManager.GetMptkEvent() != null)
            {
                StopChord();

                if (visualShaker != null)
                {
                    visualShaker.ShakeOff();
                }
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A press plays the chord whatever isClickOnlyPlayable is, so click-only mode still
            // allows playback by press.
            if (_soundFontManager.GetIsSoundFontLoaded())
            {
                PlayChord();
                
                if (visualShaker != null)
                {
                    visualShaker.ShakeOn();
                }
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            // Release stops the chord under the same sound font and event checks as OnPointerExit,
            // but without the click-only test.
            if (_soundFontManager.GetIsSoundFontLoaded() && _midiStreamManager.GetMptkEvent() != null)
            {
                StopChord();
                
                if (visualShaker != null)
                {
                    visualShaker.ShakeOff();
                }
            }
        }
    }
}
