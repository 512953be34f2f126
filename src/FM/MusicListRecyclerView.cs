using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MusicSelect;

namespace FM
{
    /// <summary>
    /// 楽曲リスト。1曲につき1つのボタンを並べ、タップされた位置をディレクターに渡す。
    /// The CanvasGroup gates every item, so the director can lock the list once a song is chosen.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class MusicListRecyclerView : MonoBehaviour
    {
        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private MusicSelectDirector musicSelectDirector;
        /// <summary>
        /// An inactive button with the children "TitleText" and "CopyrightText". Each song gets a
        /// copy of it, placed below the one before.
        /// </summary>
        [SerializeField]
        private Button itemTemplate;
        /// <summary>
        /// Parent of the items. It must lie under this object for the CanvasGroup to reach them.
        /// </summary>
        [SerializeField]
        private RectTransform content;

        [Header("Parameter")]
        [SerializeField]
        private float spacing = 10f;
        #endregion //*******************************************************************************

        private readonly List<GameObject> _items = new List<GameObject>();

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。titlesとcopyrightsは同じ位置が同じ曲
        /// </summary>
        public void SetList(string[] titles, string[] copyrights)
        {
            ClearItems();

            var templateRect = (RectTransform)itemTemplate.transform;
            float step = templateRect.sizeDelta.y + spacing;

            for (int i = 0; i < titles.Length; i++)
            {
                // Items are named by position, MusicItem0, MusicItem1 ..., as titles may repeat.
                var item = Instantiate(itemTemplate, content);
                item.name = "MusicItem" + i;
                var itemRect = (RectTransform)item.transform;
                itemRect.anchoredPosition = templateRect.anchoredPosition + new Vector2(0f, -i * step);

                item.transform.Find("TitleText").GetComponent<TextMeshProUGUI>().text = titles[i];
                // A missing copyright leaves the text empty.
                item.transform.Find("CopyrightText").GetComponent<TextMeshProUGUI>().text =
                    copyrights != null && i < copyrights.Length ? copyrights[i] : "";

                // The position is captured per item and handed to the director on tap.
                int position = i;
                item.onClick.AddListener(() => musicSelectDirector.OnMusicListClicked(position));

                item.gameObject.SetActive(true);
                _items.Add(item.gameObject);
            }
        }
        #endregion //*******************************************************************************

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
