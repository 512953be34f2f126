/*
 * Keeps an indexable, enumerable list of the SequenceContainerChild components under this object's
 * transform. The list is rebuilt in sibling order whenever the set of children changes. Each
 * SequenceContainerChild reparents itself under an active SequenceContainer when it is enabled,
 * which is what fills the list.
 */
using System.Collections;
using System.Collections.Generic;
using Panels;
using UnityEngine;

namespace ChordSequencer
{
    /// <summary>
    /// SequenceContainer配下の SequenceContainerChild を配列で扱う
    /// 新しく追加された子もList側と同期する
    /// </summary>
    public class SequenceContainer : MonoBehaviour, IEnumerable<SequenceContainerChild>
    {
        /// <summary>
        /// The index follows sibling order at the last rebuild, and the list stays empty until the
        /// children first change.
        /// </summary>
        public SequenceContainerChild this[int index] => _sequenceList[index];
        public int Count => _sequenceList.Count;

        private readonly List<SequenceContainerChild> _sequenceList = new();

        // 子要素の増減時に呼ばれる
        private void OnTransformChildrenChanged()
        {
            // The list is rebuilt from scratch, so removed children never linger and reordering is
            // picked up.
            _sequenceList.Clear();

            foreach (Transform child in transform)
            {
                _sequenceList.Add(child.GetComponent<SequenceContainerChild>());
            }
        }

        public IEnumerator<SequenceContainerChild> GetEnumerator() => _sequenceList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public GameObject[] GetSequenceList()
        {
            GameObject[] sequenceBtns = new GameObject[Count];
            for (int i = 0; i < Count; i++)
            {
                // A child without SequenceContainerChild has a null entry, and gives null here.
                sequenceBtns[i] = _sequenceList[i] != null ? _sequenceList[i].gameObject : null;
            }

            return sequenceBtns;
        }
    }

    /*
     * SequenceContainerに追加された時にトランスフォームがおかしくならないようにする
     */
    public class SequenceContainerChild : MonoBehaviour
    {
        private void OnEnable()
        {
            // SequenceContainerに追加されたとき
            var sequenceContainer = FindAnyObjectByType<SequenceContainer>();
            if (sequenceContainer != null)
            {
                // SetParent keeps the world position by default, so the object does not jump when
                // it is moved under the container.
                transform.SetParent(sequenceContainer.transform);
            }
        }
    }
}
