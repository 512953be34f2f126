using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FM
{
    /// <summary>
    /// プレイリスト。1曲につき1つのタイルを並べ、選択中の曲に印を付ける
    /// </summary>
    public class PlayListRecyclerView : MonoBehaviour
    {
        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private PlayListPanel playListPanel;
        /// <summary>
        /// An inactive button with the children "TitleText" and "SelectedMark". Each song gets a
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

            var templateRect = (RectTransform)itemTemplate.transform;
            float step = templateRect.sizeDelta.y + spacing;

            for (int i = 0; i < titles.Length; i++)
            {
                // Items are named by position: PlayListItem0, PlayListItem1 ...
                var item = Instantiate(itemTemplate, content);
                item.name = "PlayListItem" + i;
                var itemRect = (RectTransform)item.transform;
                itemRect.anchoredPosition = templateRect.anchoredPosition + new Vector2(0f, -i * step);

                item.transform.Find("TitleText").GetComponent<TextMeshProUGUI>().text = titles[i];

                int position = i;
                item.onClick.AddListener(() => OnItemClicked(position));

                item.gameObject.SetActive(true);
                _items.Add(item.gameObject);
            }

            SetSelected(selectedIndex);
        }
        #endregion //*******************************************************************************

        private void OnItemClicked(int position)
        {
            // The mark moves to the tapped tile, as the panel now holds it as the selection.
            SetSelected(position);
            playListPanel.OnPlayListClicked(position);
        }

        private void SetSelected(int selectedIndex)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].transform.Find("SelectedMark").gameObject.SetActive(i == selectedIndex);
            }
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
