/*
 * Defines audio caching modes and, as string constants, the relative asset paths of one background
 * track and four sound effects.
 */
using DG.Tweening;
using System.Linq.Expressions;
using UnityEngine;

namespace AudioManager
{
    public enum AudioCacheType
    {
        /// <summary>
        /// No clips are kept cached.
        /// </summary>
        None,
        All,        // 全音源キャッシュ
        Used,       // 使った音源のみキャッシュ
    }

    public static class BGMPath
    {
        public const string MAOU_BGM_ACOUSTIC41 = "BGM/maou_bgm_acoustic41";
    }

    public static class SEPath
    {
        public const string CANCEL4 = "SE/Cancel4";
        public const string CANCEL8 = "SE/Cancel8";
        public const string CUTTER_CLICK = "SE/Cutter(Click)";
        public const string PUSH_DESITION_BUTTON29 = "SE/PushDesitionButton29";
    }
}
