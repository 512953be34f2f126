using DG.Tweening;
using MidiPlayerTK;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MultiTheremin
{
    public class ThereminController : MonoBehaviour
    {
        [Header("MPTK")]
        public MidiStreamPlayer stream;
        [Range(0, 15)] public int channel = 0;
        [Range(0, 127)] public int program = 80;

        [Header("Boundary (UI Panel)")]
        public RectTransform boundaryPanel;
        public Canvas boundaryCanvas;
        [Tooltip("false: パネル外は鳴らない / true: パネル外でも端に吸着未満なら端扱い")]
        public bool clampInsidePanel = false;

        [Header("Key & Transpose")]
        [Tooltip("Key root pitch class. C=0, C#=1, ... B=11")]
        [Range(0, 11)] public int keyRootPc = 0;
        [Tooltip("Current transpose in semitones (instrument pitch shift).")]
        public int transposeSemitones = 0;
        [Tooltip("Clamp transpose range (optional).")]
        public bool clampTranspose = true;
        public int transposeMin = -24;
        public int transposeMax = 24;
        [Tooltip("Octave lines renderer (optional).")]
        public ThereminOctaveLines octaveLines;

        [Header("Pitch Range (Octaves)")]
        [Tooltip("Base reference note used as min (FromMinNote) or center (Centered).")]
        public int baseNote = 60;
        [Tooltip("How many octaves to span vertically. Can be 1,2,4, or any float (e.g., 1.5).")]
        public float octavesSpan = 3f;

        public enum RangeAnchorMode { FromMinNote, Centered }
        public RangeAnchorMode rangeAnchorMode = RangeAnchorMode.Centered;

        [Tooltip("Change step used by public +/- APIs (octaves).")]
        public float rangeStepOctaves = 1f;

        public float octavesSpanMin = 0.25f;
        public float octavesSpanMax = 6f;

        [Header("Center Note (baseNote)")]
        [Tooltip("Used by BaseNoteReset()")]
        public int initialBaseNote = 60;

        public bool clampBaseNote = true;
        public int baseNoteMin = 0;
        public int baseNoteMax = 127;

        [Header("Harmony (extra note)")]
        public HarmonyMode harmonyMode = HarmonyMode.Off;

        public enum HarmonyMode { Off, PerfectFifth }

        [Tooltip("Perfect fifth = +7 semitones")]
        public int fifthIntervalSemitone = 7;

        [Header("Note Velocity")]
        [Range(1, 127)] public int mainVelocity = 100;
        [Tooltip("5th note velocity scale vs main (e.g. 0.7 = 70%).")]
        [Range(0f, 1f)] public float fifthVelocityScale = 0.70f;

        [Header("Pitch mapping")]
        [Tooltip("Computed automatically from baseNote + octavesSpan. Do not edit directly.")]
        public int minNote = 48;
        [Tooltip("Computed automatically from baseNote + octavesSpan. Do not edit directly.")]
        public int maxNote = 84;
        public AnimationCurve pitchCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public float pitchTargetDeadbandSemitone = 0.02f;

        [Header("Portamento (SmoothDamp)")]
        public float portamentoSmoothTime = 0.07f;
        public float portamentoMaxSpeedSemitonePerSec = 80f;

        [Header("Pitch Bend")]
        public float bendRangeSemitones = 2f;
        public bool pitchBendUse14bit = true;

        [Header("Expression mapping (-> CC11)")]
        [Range(0, 127)] public int minExpression = 0;
        [Range(0, 127)] public int maxExpression = 127;
        public AnimationCurve expressionCurve = AnimationCurve.Linear(0, 0, 1, 1);
        public float expressionTargetSmoothTime = 0.03f;

        [Header("Axis Swap")]
        [Tooltip("ON: " +
                 "\u97f3\u91cf(Expr)\u3068\u97f3\u7a0b(Pitch)\u306e\u8ef8\u3092\u5165\u308c\u66ff\u3048\u308b" +
                 "\uff08\u6a2a=Pitch / \u7e26=Expr\uff09")]
        public bool swapPitchAndExpressionAxes = false;

        [Header("Auto NoteOff (silence gating)")]
        [Range(0, 30)] public int noteOffExpressionThreshold = 2;
        public float noteOffHoldSeconds = 0.06f;

        [Header("Pseudo ADSR (via CC11 envelope)")]
        public float attackTime = 0.03f;
        public float releaseTime = 0.12f;
        [Range(0f, 0.05f)] public float envelopeStopEpsilon = 0.01f;

        [Header("Vibrato on idle")]
        public float idleSecondsToVibrato = 0.25f;
        public float idleMoveThreshold = 0.004f;
        public bool vibratoUseModWheel = true;
        [Range(0, 127)] public int vibratoDepthCC1_MaxAtFullExpr = 70;
        public float vibratoRateHz = 6f;
        public float vibratoDepthSemitone_MaxAtFullExpr = 0.12f;

        [Header("Play control")]
        [Tooltip("true: ポインタ押下中だけ鳴る / false: 押下不要で鳴る（パネル内＆音量条件は必要）")]
        public bool holdToPlay = true;

        [Header("Retrigger")]
        [Tooltip("holdToPlay=true のとき、クリックのたびに同じ音程でも NoteOn を鳴らし直す")]
        public bool retriggerOnPointerDown = true;

        // --- runtime ---
        private MPTKEvent currentNoteEvent;
        private MPTKEvent harmonyNoteEvent;

        private int currentBaseNote = -1;
        private int harmonyBaseNote = -1;

        private float targetPitchNoteF;
        private float lastRawTargetPitchNoteF;
        private float currentPitchNoteF;
        private float pitchDampVel;

        private float exprTargetVel;
        private float exprTarget;

        private float env;
        private float envVel;

        private float lowExprTimer;

        private Vector2 lastInsideP = new Vector2(0.5f, 0.5f);
        private Vector2 lastNormPos;
        private float lastMoveTime;

        private bool vibratoOn;
        private bool hadInsideOnce;

        // --- cache ---
        private int _cachedMinNote = int.MinValue;
        private int _cachedMaxNote = int.MinValue;
        private float _cachedOctavesSpan = float.NaN;
        private int _cachedBaseNote = int.MinValue;

        private bool _mptkReady = false;
        private bool _prevPressed = false;

        private void Awake()
        {
            if (!stream)
            {
                Debug.LogError("[Theremin] MidiStreamPlayer (stream) is not assigned.");
                enabled = false;
                return;
            }

            if (initialBaseNote < 0 || initialBaseNote > 127) initialBaseNote = 60;
            if (baseNote < 0 || baseNote > 127) baseNote = initialBaseNote;

            stream.MPTK_ApplyRealTimeModulator = true;

            lastMoveTime = Time.time;

            UpdatePitchRangeAndLinesIfNeeded(force: true);

            targetPitchNoteF = minNote + transposeSemitones;
            lastRawTargetPitchNoteF = targetPitchNoteF;
            currentPitchNoteF = targetPitchNoteF;

            exprTarget = minExpression;
            env = 0f;

            lowExprTimer = 0f;
            lastNormPos = lastInsideP;
        }

        public void OnSoundFontLoaded()
        {
            if (!stream)
            {
                Debug.LogError("[Theremin] OnSoundFontLoaded: stream is null.");
                return;
            }

            StopAllNotesImmediate();

            SendProgramChange(program);
            SendModWheel(0);
            SendPitchBendCenter();
            SendExpression(127);

            _mptkReady = true;
            RebuildOctaveLines();
        }

        private void Update()
        {
            if (!_mptkReady) return;

            UpdatePitchRangeAndLinesIfNeeded(force: false);

            var p = Pointer.current;
            if (p == null)
            {
                StopAllNotesImmediate();
                _prevPressed = false;
                return;
            }

            Vector2 screenPos = p.position.ReadValue();
            bool pressed = p.press.isPressed;

            bool justPressed = pressed && !_prevPressed;
            _prevPressed = pressed;

            bool wantsToPlay = (!holdToPlay) || pressed;

            bool inside = TryGetPanelNorm01(screenPos, out Vector2 normP);

            if (inside)
            {
                lastInsideP = normP;
                hadInsideOnce = true;
            }
            else
            {
                wantsToPlay = false;
                normP = hadInsideOnce ? lastInsideP : new Vector2(0.5f, 0.5f);
            }

            float exprCoord = swapPitchAndExpressionAxes ? normP.y : normP.x;
            float pitchCoord = swapPitchAndExpressionAxes ? normP.x : normP.y;

            if (inside)
            {
                float moved = (normP - lastNormPos).magnitude;
                if (moved > idleMoveThreshold)
                {
                    lastMoveTime = Time.time;
                    lastNormPos = normP;
                    vibratoOn = false;
                }
                else if (Time.time - lastMoveTime >= idleSecondsToVibrato)
                {
                    vibratoOn = true;
                }
            }
            else
            {
                vibratoOn = false;
            }

            float exprN = Mathf.Clamp01(exprCoord);
            float exprCurveValue = Mathf.Clamp01(expressionCurve.Evaluate(exprN));
            float outExpr = Mathf.Lerp(minExpression, maxExpression, exprCurveValue);

            exprTarget = Mathf.SmoothDamp(exprTarget, outExpr, ref exprTargetVel, expressionTargetSmoothTime);
            exprTarget = Mathf.Clamp(exprTarget, 0f, 127f);

            float pitchN = Mathf.Clamp01(pitchCoord);
            float pitchCurveValue = Mathf.Clamp01(pitchCurve.Evaluate(pitchN));

            float baseTargetNoteF = Mathf.Lerp(minNote, maxNote, pitchCurveValue);
            float finalTargetNoteF = baseTargetNoteF + transposeSemitones;

            if (Mathf.Abs(finalTargetNoteF - lastRawTargetPitchNoteF) >= pitchTargetDeadbandSemitone)
                lastRawTargetPitchNoteF = finalTargetNoteF;

            targetPitchNoteF = lastRawTargetPitchNoteF;

            bool exprAboveOff = exprTarget > noteOffExpressionThreshold;

            bool shouldBeActive = wantsToPlay && exprAboveOff;
            float envTarget = (wantsToPlay && exprAboveOff) ? 1f : 0f;

            float tau = shouldBeActive ? Mathf.Max(0.0001f, attackTime) : Mathf.Max(0.0001f, releaseTime);

            if (retriggerOnPointerDown && holdToPlay && justPressed && inside && exprAboveOff)
            {
                RetriggerNow();
                env = 0f;
                envVel = 0f;
                // The retriggered note starts at the target pitch, so no glide replaces it.
                currentPitchNoteF = targetPitchNoteF;
                pitchDampVel = 0f;
            }

            env = Mathf.SmoothDamp(env, envTarget, ref envVel, tau);
            env = Mathf.Clamp01(env);

            int out11 = Mathf.Clamp(Mathf.RoundToInt(env * exprTarget), 0, 127);
            SendExpression(out11);

            if (!shouldBeActive && out11 <= noteOffExpressionThreshold)
                lowExprTimer += Time.deltaTime;
            else
                lowExprTimer = 0f;

            float portTau = Mathf.Max(0.0001f, portamentoSmoothTime);
            float maxSpeed = Mathf.Max(0.01f, portamentoMaxSpeedSemitonePerSec);

            currentPitchNoteF = Mathf.SmoothDamp(
                currentPitchNoteF,
                targetPitchNoteF,
                ref pitchDampVel,
                portTau,
                maxSpeed
            );

            float tNorm = Mathf.InverseLerp(noteOffExpressionThreshold, 127f, out11);
            tNorm = Mathf.Clamp01(tNorm);

            float pbSemitoneOffset = 0f;

            if (vibratoOn)
            {
                if (vibratoUseModWheel)
                {
                    int m = Mathf.RoundToInt(vibratoDepthCC1_MaxAtFullExpr * tNorm);
                    SendModWheel(m);
                }
                else
                {
                    float depth = vibratoDepthSemitone_MaxAtFullExpr * tNorm;
                    float ang = Time.time * Mathf.PI * 2f * vibratoRateHz;
                    pbSemitoneOffset = Mathf.Sin(ang) * depth;
                }
            }
            else if (vibratoUseModWheel)
            {
                SendModWheel(0);
            }

            bool enableFifth = (harmonyMode == HarmonyMode.PerfectFifth);

            if (currentBaseNote < 0)
            {
                if (env > 0.02f)
                    StartOrUpdateNotesAtPitch(currentPitchNoteF + pbSemitoneOffset, enableFifth);
            }
            else
            {
                StartOrUpdateNotesAtPitch(currentPitchNoteF + pbSemitoneOffset, enableFifth);

                if (lowExprTimer >= noteOffHoldSeconds && env <= envelopeStopEpsilon)
                    StopAllNotesImmediate();
            }
        }

        private void RetriggerNow()
        {
            float noteF = targetPitchNoteF;

            int v1 = Mathf.Clamp(mainVelocity, 1, 127);
            int v5 = Mathf.Clamp(Mathf.RoundToInt(v1 * fifthVelocityScale), 1, 127);

            int baseN = Mathf.Clamp(Mathf.RoundToInt(noteF), 0, 127);
            float offset = noteF - baseN;
            SendPitchBendSemitoneOffset(offset);

            if (currentNoteEvent != null)
                stream.MPTK_StopEvent(currentNoteEvent);

            currentNoteEvent = NoteOn(baseN, v1);
            stream.MPTK_PlayEvent(currentNoteEvent);
            currentBaseNote = baseN;

            if (harmonyMode == HarmonyMode.PerfectFifth)
            {
                int fifthBase = Mathf.Clamp(baseN + fifthIntervalSemitone, 0, 127);

                if (harmonyNoteEvent != null)
                    stream.MPTK_StopEvent(harmonyNoteEvent);

                harmonyNoteEvent = NoteOn(fifthBase, v5);
                stream.MPTK_PlayEvent(harmonyNoteEvent);
                harmonyBaseNote = fifthBase;
            }
            else
            {
                StopHarmonyOnly();
            }
        }

        // ---------------- API for UI ----------------

        public void SetAxisSwap(bool on)
        {
            swapPitchAndExpressionAxes = on;
            RebuildOctaveLines();
        }

        public void ToggleAxisSwap()
        {
            swapPitchAndExpressionAxes = !swapPitchAndExpressionAxes;
            RebuildOctaveLines();
        }

        public int GetAxisSwapState()
        {
            return swapPitchAndExpressionAxes ? 1 : 0;
        }

        public int ToggleAxisSwapAndGetState()
        {
            swapPitchAndExpressionAxes = !swapPitchAndExpressionAxes;
            RebuildOctaveLines();
            return swapPitchAndExpressionAxes ? 1 : 0;
        }

        public void SetHoldToPlay(bool on)
        {
            holdToPlay = on;
        }

        public void ToggleHoldToPlay()
        {
            holdToPlay = !holdToPlay;
        }

        public void SetHarmonyOff()
        {
            harmonyMode = HarmonyMode.Off;
            StopHarmonyOnly();
        }

        public void SetHarmonyPerfectFifthOn()
        {
            harmonyMode = HarmonyMode.PerfectFifth;
        }

        public int ToggleHarmony()
        {
            harmonyMode = (harmonyMode == HarmonyMode.Off) ? HarmonyMode.PerfectFifth : HarmonyMode.Off;
            if (harmonyMode == HarmonyMode.Off)
                StopHarmonyOnly();

            return (harmonyMode != HarmonyMode.Off) ? 1 : 0;
        }

        public void TransposePlusSemitone() => TransposeBySemitone(+1);
        public void TransposeMinusSemitone() => TransposeBySemitone(-1);
        public void TransposePlusOctave() => TransposeBySemitone(+12);
        public void TransposeMinusOctave() => TransposeBySemitone(-12);

        public void TransposeBySemitone(int delta)
        {
            transposeSemitones += delta;
            if (clampTranspose)
                transposeSemitones = Mathf.Clamp(transposeSemitones, transposeMin, transposeMax);

            RebuildOctaveLines();
        }

        public void TransposeReset()
        {
            transposeSemitones = 0;
            RebuildOctaveLines();
        }

        public void RangePlus() => ChangeOctavesSpan(+rangeStepOctaves);
        public void RangeMinus() => ChangeOctavesSpan(-rangeStepOctaves);

        public void ChangeOctavesSpan(float deltaOctaves)
        {
            octavesSpan += deltaOctaves;
            octavesSpan = Mathf.Clamp(octavesSpan, octavesSpanMin, octavesSpanMax);
            UpdatePitchRangeAndLinesIfNeeded(force: true);
        }

        public void SetOctavesSpan(float value)
        {
            octavesSpan = Mathf.Clamp(value, octavesSpanMin, octavesSpanMax);
            UpdatePitchRangeAndLinesIfNeeded(force: true);
        }

        public void BaseNotePlusSemitone() => ChangeBaseNoteSemitone(+1);
        public void BaseNoteMinusSemitone() => ChangeBaseNoteSemitone(-1);
        public void BaseNotePlusOctave() => ChangeBaseNoteSemitone(+12);
        public void BaseNoteMinusOctave() => ChangeBaseNoteSemitone(-12);

        public void ChangeBaseNoteSemitone(int delta)
        {
            baseNote += delta;

            if (clampBaseNote)
                baseNote = Mathf.Clamp(baseNote, baseNoteMin, baseNoteMax);

            UpdatePitchRangeAndLinesIfNeeded(force: true);
        }

        public void BaseNoteReset()
        {
            baseNote = Mathf.Clamp(initialBaseNote, 0, 127);
            UpdatePitchRangeAndLinesIfNeeded(force: true);
        }

        public void SetKeyRootPc(int pc0to11)
        {
            keyRootPc = Mod(pc0to11, 12);
            RebuildOctaveLines();
        }

        public void StopImmediately()
        {
            StopAllNotesImmediate();
            SendExpression(0);
        }

        private void StopHarmonyOnly()
        {
            if (harmonyNoteEvent != null)
                stream.MPTK_StopEvent(harmonyNoteEvent);

            harmonyNoteEvent = null;
            harmonyBaseNote = -1;
        }

        // ---------------- private helpers ----------------

        private void UpdatePitchRangeAndLinesIfNeeded(bool force = false)
        {
            int spanSemitones = Mathf.Max(1, Mathf.RoundToInt(octavesSpan * 12f));

            int newMinNote;
            int newMaxNote;

            if (rangeAnchorMode == RangeAnchorMode.FromMinNote)
            {
                newMinNote = baseNote;
                newMaxNote = baseNote + spanSemitones;
            }
            else
            {
                int half = spanSemitones / 2;
                newMinNote = baseNote - half;
                newMaxNote = baseNote + (spanSemitones - half);
            }

            newMinNote = Mathf.Clamp(newMinNote, 0, 127);
            newMaxNote = Mathf.Clamp(newMaxNote, 0, 127);

            if (newMaxNote <= newMinNote)
                newMaxNote = Mathf.Min(127, newMinNote + 1);

            minNote = newMinNote;
            maxNote = newMaxNote;

            bool changed =
                force ||
                minNote != _cachedMinNote ||
                maxNote != _cachedMaxNote ||
                !Mathf.Approximately(octavesSpan, _cachedOctavesSpan) ||
                baseNote != _cachedBaseNote;

            if (!changed) return;

            _cachedMinNote = minNote;
            _cachedMaxNote = maxNote;
            _cachedOctavesSpan = octavesSpan;
            _cachedBaseNote = baseNote;

            RebuildOctaveLines();
        }

        private void RebuildOctaveLines()
        {
            if (!octaveLines) return;

            octaveLines.boundaryPanel = boundaryPanel;
            octaveLines.minNote = minNote;
            octaveLines.maxNote = maxNote;
            octaveLines.transposeSemitones = transposeSemitones;

            int baseRoot = Mod(keyRootPc + transposeSemitones, 12);
            octaveLines.keyRootPc = baseRoot;

            octaveLines.swapPitchAndExpressionAxes = swapPitchAndExpressionAxes;

            octaveLines.Rebuild();
        }

        private static int Mod(int a, int m)
        {
            int r = a % m;
            return r < 0 ? r + m : r;
        }

        private bool TryGetPanelNorm01(Vector2 screenPos, out Vector2 norm01)
        {
            norm01 = default;

            if (!boundaryPanel) return false;

            Camera cam = null;
            if (boundaryCanvas && boundaryCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
                cam = boundaryCanvas.worldCamera;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                    boundaryPanel, screenPos, cam, out Vector2 local))
                return false;

            Rect r = boundaryPanel.rect;

            if (!r.Contains(local))
            {
                if (!clampInsidePanel) return false;
            }

            float nx = Mathf.InverseLerp(r.xMin, r.xMax, Mathf.Clamp(local.x, r.xMin, r.xMax));
            float ny = Mathf.InverseLerp(r.yMin, r.yMax, Mathf.Clamp(local.y, r.yMin, r.yMax));

            norm01 = new Vector2(nx, ny);
            return true;
        }

        private void StartOrUpdateNotesAtPitch(float noteF, bool enableFifth)
        {
            if (bendRangeSemitones < 1f) bendRangeSemitones = 1f;

            int v1 = Mathf.Clamp(mainVelocity, 1, 127);
            int v5 = Mathf.Clamp(Mathf.RoundToInt(v1 * fifthVelocityScale), 1, 127);

            int baseN = Mathf.Clamp(Mathf.RoundToInt(noteF), 0, 127);
            float offset = noteF - baseN;

            SendPitchBendSemitoneOffset(offset);

            if (currentBaseNote < 0)
            {
                currentNoteEvent = NoteOn(baseN, v1);
                stream.MPTK_PlayEvent(currentNoteEvent);
                currentBaseNote = baseN;
            }
            else if (baseN != currentBaseNote)
            {
                if (currentNoteEvent != null)
                    stream.MPTK_StopEvent(currentNoteEvent);

                currentNoteEvent = NoteOn(baseN, v1);
                stream.MPTK_PlayEvent(currentNoteEvent);
                currentBaseNote = baseN;
            }

            if (enableFifth)
            {
                int fifthBase = Mathf.Clamp(baseN + fifthIntervalSemitone, 0, 127);

                if (harmonyBaseNote < 0)
                {
                    harmonyNoteEvent = NoteOn(fifthBase, v5);
                    stream.MPTK_PlayEvent(harmonyNoteEvent);
                    harmonyBaseNote = fifthBase;
                }
                else if (fifthBase != harmonyBaseNote)
                {
                    if (harmonyNoteEvent != null)
                        stream.MPTK_StopEvent(harmonyNoteEvent);

                    harmonyNoteEvent = NoteOn(fifthBase, v5);
                    stream.MPTK_PlayEvent(harmonyNoteEvent);
                    harmonyBaseNote = fifthBase;
                }
            }
            else
            {
                StopHarmonyOnly();
            }
        }

        private void StopAllNotesImmediate()
        {
            SendPitchBendCenter();

            if (currentNoteEvent != null)
                stream.MPTK_StopEvent(currentNoteEvent);

            if (harmonyNoteEvent != null)
                stream.MPTK_StopEvent(harmonyNoteEvent);

            currentNoteEvent = null;
            currentBaseNote = -1;

            harmonyNoteEvent = null;
            harmonyBaseNote = -1;
        }

        private MPTKEvent NoteOn(int noteNumber, int velocity)
        {
            return new MPTKEvent()
            {
                Command = MPTKCommand.NoteOn,
                Channel = channel,
                Value = noteNumber,
                Velocity = Mathf.Clamp(velocity, 0, 127)
            };
        }

        private void SendProgramChange(int prog)
        {
            stream.MPTK_PlayEvent(new MPTKEvent()
            {
                Command = MPTKCommand.PatchChange,
                Channel = channel,
                Value = Mathf.Clamp(prog, 0, 127)
            });
        }

        private void SendExpression(int value)
        {
            stream.MPTK_PlayEvent(new MPTKEvent()
            {
                Command = MPTKCommand.ControlChange,
                Channel = channel,
                Controller = MPTKController.Expression,
                Value = Mathf.Clamp(value, 0, 127)
            });
        }

        private void SendModWheel(int value)
        {
            stream.MPTK_PlayEvent(new MPTKEvent()
            {
                Command = MPTKCommand.ControlChange,
                Channel = channel,
                Controller = MPTKController.ModWheel,
                Value = Mathf.Clamp(value, 0, 127)
            });
        }

        private void SendPitchBendCenter()
        {
            int center14 = 8192;
            // The wheel's value is 14-bit either way; without 14 bits its low 7 bits stay 0.
            int v = pitchBendUse14bit ? center14 : (center14 >> 7) << 7;

            stream.MPTK_PlayEvent(new MPTKEvent()
            {
                Command = MPTKCommand.PitchWheelChange,
                Channel = channel,
                Value = v
            });
        }

        private void SendPitchBendSemitoneOffset(float semitoneOffset)
        {
            if (bendRangeSemitones <= 0.0001f) return;

            float norm = semitoneOffset / bendRangeSemitones;
            norm = Mathf.Clamp(norm, -1f, 1f);

            int v14 = Mathf.RoundToInt(8192f + norm * 8192f);
            v14 = Mathf.Clamp(v14, 0, 16383);

            int v = pitchBendUse14bit ? v14 : (v14 >> 7) << 7;

            stream.MPTK_PlayEvent(new MPTKEvent()
            {
                Command = MPTKCommand.PitchWheelChange,
                Channel = channel,
                Value = v
            });
        }
    }
}
