using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using RhythmMachine;

namespace FM
{
    /// <summary>
    /// リズムパターンのリスト。1パターンにつき1つのボタンを並べ、読み込んだパターンにチェックを付ける
    /// </summary>
    public class PatternListRecyclerView : MonoBehaviour
    {
        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private PatternListPanel patternListPanel;
        /// <summary>
        /// An inactive button with the children "NameText" and "Checkmark". Each pattern gets a
        /// copy of it, placed below the one before.
        /// </summary>
        [SerializeField]
        private Button itemTemplate;
        [SerializeField]
        private RectTransform content;

        [Header("Parameter")]
        [SerializeField]
        private float spacing = 10f;
        #endregion //*******************************************************************************

        private readonly List<GameObject> _items = new List<GameObject>();

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。チェックはすべて外れた状態で始まる
        /// </summary>
        public void SetList(string[] names)
        {
            ClearItems();

            var templateRect = (RectTransform)itemTemplate.transform;
            float step = templateRect.sizeDelta.y + spacing;

            for (int i = 0; i < names.Length; i++)
            {
                // Items are named by position: PatternItem0, PatternItem1 ...
                var item = Instantiate(itemTemplate, content);
                item.name = "PatternItem" + i;
                var itemRect = (RectTransform)item.transform;
                itemRect.anchoredPosition = templateRect.anchoredPosition + new Vector2(0f, -i * step);

                item.transform.Find("NameText").GetComponent<TextMeshProUGUI>().text = names[i];
                item.transform.Find("Checkmark").gameObject.SetActive(false);

                int position = i;
                item.onClick.AddListener(() => OnItemClicked(position));

                item.gameObject.SetActive(true);
                _items.Add(item.gameObject);
            }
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
            for (int i = 0; i < _items.Count; i++)
            {
                SetCheckmarkVisibility(i, i == position);
            }
            patternListPanel.OnPlayListClicked(position);
        }

        private void ClearItems()
        {
            foreach (var item in _items)
            {
                // Destroy takes effect at the end of the frame, so the item is hidden at once.
                item.SetActive(false);
                Destroy(item);
            }
            _items.Clear();
        }
    }
}
