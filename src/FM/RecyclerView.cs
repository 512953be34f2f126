using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FM
{
    /// <summary>
    /// リストの共通部分。テンプレートのボタンを1行につき1つ複製し、前の行の下に並べる
    /// </summary>
    public abstract class RecyclerView : MonoBehaviour
    {
        #region インスペクタから //*****************************************************************
        /// <summary>
        /// An inactive button whose children hold the row's texts and marks. Each row gets a copy
        /// of it, placed below the one before.
        /// </summary>
        [Header("Assets")]
        [SerializeField]
        private Button itemTemplate;
        [SerializeField]
        private RectTransform content;

        [Header("Parameter")]
        [SerializeField]
        private float spacing = 10f;
        #endregion //*******************************************************************************

        protected readonly List<GameObject> _items = new List<GameObject>();

        /// <summary>
        /// Adds the next row, named by its position (prefix0, prefix1 ...), as rows may repeat a
        /// title. Its tap hands the position on.
        /// </summary>
        protected Button AddItem(string namePrefix, System.Action<int> onClicked)
        {
            int position = _items.Count;
            var templateRect = (RectTransform)itemTemplate.transform;
            var item = Instantiate(itemTemplate, content);
            item.name = namePrefix + position;
            ((RectTransform)item.transform).anchoredPosition =
                templateRect.anchoredPosition + new Vector2(0f, -position * (templateRect.sizeDelta.y + spacing));
            item.onClick.AddListener(() => onClicked(position));
            item.gameObject.SetActive(true);
            _items.Add(item.gameObject);
            return item;
        }

        protected static void SetText(Button item, string childName, string text)
        {
            item.transform.Find(childName).GetComponent<TextMeshProUGUI>().text = text;
        }

        /// <summary>Shows the named child (a mark) on the row at index only.</summary>
        protected void SetMarked(string childName, int index)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].transform.Find(childName).gameObject.SetActive(i == index);
            }
        }

        protected void ClearItems()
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
