/*
 * Holds readme content as an asset: an icon, a title, and sections that each have a heading, body
 * text and a labeled link.
 */
using AppInfoManager;
using System;
using UnityEngine;

namespace MidiPlayerTK
{
    public class Readme : ScriptableObject
    {
        public Texture2D icon;
        public string title;
        public Section[] sections;

        public bool loadedLayout;

        [Serializable]
        public class Section
        {
            public string heading, text, linkText, url;
        }
    }
}
