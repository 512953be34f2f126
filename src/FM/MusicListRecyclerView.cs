using UnityEngine;
using MusicSelect;

namespace FM
{
    /// <summary>
    /// 楽曲リスト。1曲につき1つのボタンを並べ、タップされた位置をディレクターに渡す。
    /// The CanvasGroup gates every item, so the director can lock the list once a song is chosen;
    /// the content must lie under this object for it to reach them. Rows: MusicItem0 ..., each
    /// with the children "TitleText" and "CopyrightText".
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class MusicListRecyclerView : RecyclerView
    {
        #region インスペクタから //*****************************************************************
        [SerializeField]
        private MusicSelectDirector musicSelectDirector;
        #endregion //*******************************************************************************

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。titlesとcopyrightsは同じ位置が同じ曲
        /// </summary>
        public void SetList(string[] titles, string[] copyrights)
        {
            ClearItems();

            for (int i = 0; i < titles.Length; i++)
            {
                var item = AddItem("MusicItem", musicSelectDirector.OnMusicListClicked);
                SetText(item, "TitleText", titles[i]);
                // A missing copyright leaves the text empty.
                SetText(item, "CopyrightText", copyrights != null && i < copyrights.Length ? copyrights[i] : "");
            }
        }
        #endregion //*******************************************************************************
    }
}
