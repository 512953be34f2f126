using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace FM
{
    /// <summary>
    /// How a saved data name is written: in the list and in the delete confirm that names it.
    /// </summary>
    [Serializable]
    public class DataNameTextStyle
    {
        /// <summary>
        /// Left as is on the text when not set.
        /// </summary>
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public Color color = Color.black;
        public FontStyles fontStyle = FontStyles.Normal;

        public void Apply(TMP_Text text)
        {
            if (font != null)
            {
                text.font = font;
            }
            text.fontSize = fontSize;
            text.color = color;
            text.fontStyle = fontStyle;
        }
    }

    /// <summary>
    /// セーブデータ名のリスト。読み込み中のデータはピンクで、選択中のデータは印で示す
    /// </summary>
    public class DataListRecyclerView : MonoBehaviour
    {
        #region インスペクタから //*****************************************************************
        [Header("Assets")]
        [SerializeField]
        private DataListPanel dataListPanel;
        /// <summary>
        /// An inactive button with an Image and the children "NameText" and "SelectedMark". Each
        /// name gets a copy of it, placed below the one before.
        /// </summary>
        [SerializeField]
        private Button itemTemplate;
        [SerializeField]
        private RectTransform content;

        [Header("Parameter")]
        [SerializeField]
        private float spacing = 10f;
        [SerializeField]
        private Color loadedColor = new Color(1f, 0.75f, 0.85f, 1f);
        [SerializeField]
        private DataNameTextStyle dataNameTextStyle = new DataNameTextStyle();
        #endregion //*******************************************************************************

        public DataNameTextStyle DataNameTextStyle => dataNameTextStyle;

        private readonly List<GameObject> _items = new List<GameObject>();
        private string[] _names = Array.Empty<string>();

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。loadedNameとselectedNameはnullでもよい（該当なし）
        /// </summary>
        public void SetList(string[] names, string loadedName, string selectedName)
        {
            ClearItems();
            _names = names ?? Array.Empty<string>();

            var templateRect = (RectTransform)itemTemplate.transform;
            float step = templateRect.sizeDelta.y + spacing;

            for (int i = 0; i < _names.Length; i++)
            {
                // Items are named by position: DataItem0, DataItem1 ...
                var item = Instantiate(itemTemplate, content);
                item.name = "DataItem" + i;
                var itemRect = (RectTransform)item.transform;
                itemRect.anchoredPosition = templateRect.anchoredPosition + new Vector2(0f, -i * step);

                var nameText = item.transform.Find("NameText").GetComponent<TextMeshProUGUI>();
                dataNameTextStyle.Apply(nameText);
                nameText.text = _names[i];

                // The loaded data is highlighted in pink; the others keep the template's color.
                if (_names[i] == loadedName)
                {
                    item.GetComponent<Image>().color = loadedColor;
                }

                string dataName = _names[i];
                item.onClick.AddListener(() => OnItemClicked(dataName));

                item.gameObject.SetActive(true);
                _items.Add(item.gameObject);
            }

            SetSelected(selectedName);
        }
        #endregion //*******************************************************************************

        private void OnItemClicked(string dataName)
        {
            // The mark moves to the tapped name, as the panel now holds it as the selection.
            SetSelected(dataName);
            dataListPanel.OnDataListClicked(dataName);
        }

        private void SetSelected(string selectedName)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                _items[i].transform.Find("SelectedMark").gameObject.SetActive(selectedName != null && _names[i] == selectedName);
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
