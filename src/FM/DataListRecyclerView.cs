using System;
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
    /// セーブデータ名のリスト。読み込み中のデータはピンクで、選択中のデータは印で示す。
    /// Rows: DataItem0 ..., each with an Image and the children "NameText" and "SelectedMark".
    /// </summary>
    public class DataListRecyclerView : RecyclerView
    {
        #region インスペクタから //*****************************************************************
        [SerializeField]
        private DataListPanel dataListPanel;
        [SerializeField]
        private Color loadedColor = new Color(1f, 0.75f, 0.85f, 1f);
        [SerializeField]
        private DataNameTextStyle dataNameTextStyle = new DataNameTextStyle();
        #endregion //*******************************************************************************

        public DataNameTextStyle DataNameTextStyle => dataNameTextStyle;

        private string[] _names = Array.Empty<string>();

        #region パブリック関数 //*******************************************************************
        /// <summary>
        /// リストの設定。loadedNameとselectedNameはnullでもよい（該当なし）
        /// </summary>
        public void SetList(string[] names, string loadedName, string selectedName)
        {
            ClearItems();
            _names = names ?? Array.Empty<string>();

            foreach (var dataName in _names)
            {
                var item = AddItem("DataItem", OnItemClicked);
                dataNameTextStyle.Apply(item.transform.Find("NameText").GetComponent<TextMeshProUGUI>());
                SetText(item, "NameText", dataName);

                // The loaded data is highlighted in pink; the others keep the template's color.
                if (dataName == loadedName)
                {
                    item.GetComponent<Image>().color = loadedColor;
                }
            }

            SetMarked("SelectedMark", Array.IndexOf(_names, selectedName));
        }
        #endregion //*******************************************************************************

        private void OnItemClicked(int position)
        {
            // The mark moves to the tapped name, as the panel now holds it as the selection.
            SetMarked("SelectedMark", position);
            dataListPanel.OnDataListClicked(_names[position]);
        }
    }
}
