/*
 * Wraps a MIDI stream player to sound notes and chords on demand and to change patch and release
 * time. A single note is kept in _mptkEvent so StopNote can end it, while a chord's notes are kept
 * in _mptkEvents until StopChord. PlayChord stops the previous chord first, so only one chord
 * started through it sounds at a time.
 */
using MidiPlayerTK;
using System.Collections.Generic;
using UnityEngine;

    public class MidiStreamManager : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField]
        private MidiStreamPlayer midiStreamPlayer;

        [Header("Parameter")]
        public int streamChannel = 15;

        /// <summary>
        /// Last event sent by PlayNote, PlayChord or SetPatch; StopNote stops whatever it holds, so
        /// any later call replaces the note it would stop.
        /// </summary>
        private MPTKEvent _mptkEvent;
        private readonly List<MPTKEvent> _mptkEvents = new List<MPTKEvent>();

        public int GetStreamChannel()
        {
            return streamChannel;
        }
        
        public MPTKEvent GetMptkEvent()
        {
            return _mptkEvent;
        }
        
        /// <summary>
        /// The default channel 15 matches the default streamChannel; each call creates a new event
        /// and keeps only that one.
        /// </summary>
        public void PlayNote(int noteNo, int channel = 15, 
                             int duration = -1, int velocity = 100, long delay = 0)
        {
            //新規インスタンス生成、発音に必要な値を代入している
            _mptkEvent = new MPTKEvent()
            {
                //ノートオン (144)  command
                Command = MPTKCommand.NoteOn,
                //発音するトラック
                Channel = channel,
                //発音の長さ
                Duration = duration,
                //ノート番号の採用
                Value = noteNo,
                //発音の強弱
                Velocity = velocity,
                //発音までの遅延時間
                Delay = delay
            };

            //発音開始
            midiStreamPlayer.MPTK_PlayEvent(_mptkEvent);
        }

        public void StopNote()
        {
            //発音停止
            midiStreamPlayer.MPTK_StopEvent(_mptkEvent);

            _mptkEvent = null;
        }

        /// <summary>
        /// Each note becomes its own event, all with the same timing and velocity; _mptkEvent is
        /// left holding the last of them.
        /// </summary>
        public void PlayChord(int[] noteNos, int channel,
                              int duration = -1, int velocity = 100, long delay = 0)
        {
            StopChord();
            
            foreach (var noteNo in noteNos)
            {
                _mptkEvent = new MPTKEvent()
                {
                    Command = MPTKCommand.NoteOn,
                    Channel = channel,
                    Duration = duration,
                    Value = noteNo,
                    Velocity = velocity,
                    Delay = delay
                };

                midiStreamPlayer.MPTK_PlayEvent(_mptkEvent);
                _mptkEvents.Add(_mptkEvent);
            }
        }

        /// <summary>
        /// Stops every stored chord event and empties the list, so with no chord sounding it does
        /// nothing.
        /// </summary>
        public void StopChord()
        {
            for (int i = 0; i < _mptkEvents.Count; i++)
            {
                midiStreamPlayer.MPTK_StopEvent(_mptkEvents[i]);
                _mptkEvents[i] = null;
            }
            _mptkEvents.Clear();
        }
        
        public void SetSustainTime(float sustainTime)
        {
            midiStreamPlayer.MPTK_ReleaseTimeMod = sustainTime;
        }

        /// <summary>
        /// すべての発音をクリア
        /// </summary>
        public void ClearAllSound()
        {
            midiStreamPlayer.MPTK_ClearAllSound(false);
        }
        
        /// <summary>
        /// 音色替え
        /// </summary>
        public void SetPatch(int patchNo, int channel)
        {
            _mptkEvent = new MPTKEvent()
            {
                //パッチ変更 (192) command
                Command = MPTKCommand.PatchChange,
                //対象のトラック
                Channel = channel,
                //音色番号の採用
                Value = patchNo,
            };

            //音色変更を送信
            midiStreamPlayer.MPTK_PlayEvent(_mptkEvent);

        }
    }
