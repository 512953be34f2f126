/*
 * Runs a name-entry dialog. Start hides the cover and input panels by zeroing their alpha and
 * deactivating them, and it caches the AudioSource, so Start must run before Open. Open plays a
 * sound and activates both panels. It gives the input panel the submit callback, default name and
 * duplicate names, then fades the cover in, followed by the input panel.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace NameManager
{
    /// <summary>
    /// Guarantees the GetComponent&lt;AudioSource&gt; call in Start finds a component.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class NameManager : MonoBehaviour
    {
        [Header("Assets")]
        [SerializeField] private GameObject coverPanel;
        [SerializeField] private NameInputPanel nameInputPanel;

        [SerializeField] private AudioClip audioClip;

        private AudioSource _audioSource;

        private void Start()
        {
            coverPanel.GetComponent<CanvasGroup>().alpha = 0;
            coverPanel.SetActive(false);

            _audioSource = GetComponent<AudioSource>();
            
            nameInputPanel.gameObject.GetComponent<CanvasGroup>().alpha = 0;
            nameInputPanel.gameObject.SetActive(false);
        }

        public void Open(string defaultFileName, List<string> duplicateFileNames, Func<string, bool> onSubmit = null)
        {
            _audioSource.PlayOneShot(audioClip);

            coverPanel.SetActive(true);
            nameInputPanel.gameObject.SetActive(true);
            
            // onSubmit defaults to null and is passed on unchanged.
            nameInputPanel.SetSubmitHandler(onSubmit);
            nameInputPanel.SetName(defaultFileName);
            nameInputPanel.SetDuplicateName(duplicateFileNames);

            #region Animation

            // The input panel's 0.5 s fade starts only in OnComplete, so the two fades run one
            // after the other for 1 s in total. Each tween is linked to its own object so it dies
            // with that object.
            coverPanel.GetComponent<CanvasGroup>().DOFade(1, 0.5f)
                .SetLink(coverPanel)
                .OnComplete(() =>
                {
                    nameInputPanel.gameObject.GetComponent<CanvasGroup>().DOFade(1, 0.5f).SetLink(nameInputPanel.gameObject);
                });

            #endregion
        }
    }
}
