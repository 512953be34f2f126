using UnityEngine;

namespace FM
{
    /// <summary>
    /// プレイリスト。1曲につき1つのタイルを並べ、選択中の曲に印を付ける。
    /// Rows: PlayListItem0 ..., each with the children "TitleText" and "SelectedMark".
    /// </summary>
    public class PlayListRecyclerView : RecyclerView
    {
        #region インスペクタから //*****************************************************************
        [SerializeField]
        private PlayListPanel playListPanel;
        #endregion //*******************************************************************************

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。localeNoは0が日本語、1が英語。selectedIndexが-1なら印なし
        /// </summary>
        public void SetList(MusicDBManager.MusicInfos infos, int localeNo, int selectedIndex)
        {
            ClearItems();

            // Titles follow the Locale order: Jp first, then En.
            string[] titles = localeNo == (int)LocaleManager.LocaleManager.Locale.Jp ? infos.jpTitles : infos.enTitles;
            if (titles == null)
            {
                return;
            }

            foreach (var title in titles)
            {
                SetText(AddItem("PlayListItem", OnItemClicked), "TitleText", title);
            }

            SetMarked("SelectedMark", selectedIndex);
        }
        #endregion //*******************************************************************************

        private void OnItemClicked(int position)
        {
            // The mark moves to the tapped tile, as the panel now holds it as the selection.
            SetMarked("SelectedMark", position);
            playListPanel.OnPlayListClicked(position);
        }
    }
}
