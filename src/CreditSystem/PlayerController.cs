/*
 * Plays a scripted entrance. Entertainment puts the character at local x 3.8 facing -90 degrees
 * and, after one second, runs it to -1.8. It then sets the animator Status to 1 and eases to -2.4.
 * Finally it turns 200 degrees about the world Y axis and sets Status to 2. Every tween carries
 * the id "Tween", so a new call kills the running chain before restarting.
 */
using DG.Tweening;
using UnityEngine;

namespace CreditSystem
{
    // シンプルな移動アニメーション制御
    public class PlayerController : MonoBehaviour
    {
        private Animator _animator;

        private void Awake()
        {
            // Cached in Awake so the animator is ready when CreditSystem calls Entertainment.
            _animator = GetComponent<Animator>();
        }

        // Startから実行したいときはコルーチンで開始時間をずらすとかがいい
        public void Entertainment()
        {
            // Stops any chain still running so two sequences never move the same transform at
            // once.
            DOTween.Kill("Tween");
            
            transform.localPosition = new Vector3(3.8f, transform.localPosition.y, transform.localPosition.z);
            transform.rotation = Quaternion.Euler(0,-90,0);
            _animator.Play("RunA(PropC)_Front@loop");
            transform.DOLocalMoveX(-1.8f, 3.0f).SetDelay(1.0f).SetLink(gameObject).SetId("Tween").SetEase(Ease.InOutCubic).OnComplete(() =>
            {
                _animator.SetInteger("Status", 1);
                transform.DOLocalMoveX(-2.4f, 2.0f).SetLink(gameObject).SetId("Tween").SetEase(Ease.OutCubic).OnComplete(() =>
                {
                    // WorldAxisAdd adds 200 degrees to the current facing instead of setting an
                    // absolute angle.
                    transform.DORotate(new Vector3(0.0f, 200.0f, 0.0f), 1.0f, RotateMode.WorldAxisAdd).SetLink(gameObject).SetId("Tween").SetEase(Ease.InOutCubic).OnComplete(() =>
                    {
                        _animator.SetInteger("Status", 2);
                    });
                });
            });
        }
    }
}
