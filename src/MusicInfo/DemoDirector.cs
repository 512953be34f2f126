/*
 * At start, fills the MusicInfo panel with fixed title and credit text and runs its show-then-hide
 * animation.
 */
using UnityEngine;

namespace MusicInfo
{
    public class DemoDirector : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private MusicInfo musicInfo;

        private void Start()
        {
            musicInfo.Init("いつか見上げてた遠い空", "作詞・作曲：たろう～");
            musicInfo.InOut();
        }

    }
}
