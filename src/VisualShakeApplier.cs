/*
 * Adds a noise shake from ContinuesNoiseShaker to a stored base local pose in each LateUpdate, so
 * the shake is applied after other scripts have moved the object.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(ContinuesNoiseShaker))]
public class VisualShakeApplier : MonoBehaviour
{
    private ContinuesNoiseShaker _shaker;
    private Vector3 _baseLocalPos;
    private Quaternion _baseLocalRot;

    void Awake()
    {
        _shaker = GetComponent<ContinuesNoiseShaker>();
        _baseLocalPos = transform.localPosition;
        _baseLocalRot = transform.localRotation;
    }

    void LateUpdate()
    {
        if (_shaker == null) return;

        // メインが localPosition/localRotation を触っている前提：ローカル空間でオフセットを合成
        transform.SetLocalPositionAndRotation(
            _baseLocalPos + _shaker.PositionOffsetLocal,
            Quaternion.Euler(_shaker.RotationOffsetEulerLocal) * _baseLocalRot
        );
    }

    // メインの変更でベースが変わった時に呼ぶ
    public void Rebase()
    {
        // Removes the current offset so the shaken pose now on the transform becomes the new
        // unshaken base; rotation is undone with the inverse offset. Call this after other code
        // moves the object, or the next LateUpdate overwrites that move.
        _baseLocalPos = transform.localPosition - (_shaker != null ? _shaker.PositionOffsetLocal : Vector3.zero);
        _baseLocalRot = (_shaker != null ? Quaternion.Inverse(Quaternion.Euler(_shaker.RotationOffsetEulerLocal)) : Quaternion.identity)
            * transform.localRotation;
    }
}
