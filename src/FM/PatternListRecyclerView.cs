using UnityEngine;
using RhythmMachine;

namespace FM
{
    /// <summary>
    /// リズムパターンのリスト。1パターンにつき1つのボタンを並べ、読み込んだパターンにチェックを付ける。
    /// Rows: PatternItem0 ..., each with the children "NameText" and "Checkmark".
    /// </summary>
    public class PatternListRecyclerView : RecyclerView
    {
        #region インスペクタから //*****************************************************************
        [SerializeField]
        private PatternListPanel patternListPanel;
        #endregion //*******************************************************************************

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。チェックはすべて外れた状態で始まる
        /// </summary>
        public void SetList(string[] names)
        {
            ClearItems();

            foreach (var patternName in names)
            {
                SetText(AddItem("PatternItem", OnItemClicked), "NameText", patternName);
            }
            SetMarked("Checkmark", -1);
        }

        /// <summary>
        /// 指定した位置のチェックの表示/非表示。範囲外の位置は何もしない
        /// </summary>
        public void SetCheckmarkVisibility(int index, bool visible)
        {
            if (index < 0 || index >= _items.Count)
            {
                return;
            }

            _items[index].transform.Find("Checkmark").gameObject.SetActive(visible);
        }
        #endregion //*******************************************************************************

        private void OnItemClicked(int position)
        {
            // Only the tapped pattern stays checked, as it is the one the panel loads.
            SetMarked("Checkmark", position);
            patternListPanel.OnPlayListClicked(position);
        }
    }
}
