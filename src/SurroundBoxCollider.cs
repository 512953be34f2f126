/*
 * On start, adds a BoxCollider sized to enclose every enabled renderer on this object and its
 * children. While measuring, the transform is set to the origin with no rotation and unit scale,
 * so the world-space bounds can be used as the collider's center and size. The original pose is
 * then restored.
 */
using UnityEngine;

public class SurroundBoxCollider : MonoBehaviour
{
    void Start()
    {
        var tmpPosition = transform.position;
        var tmpRotation = transform.rotation;
        var tmpScale = transform.localScale;

        transform.position = new Vector3(0, 0, 0);
        transform.rotation = Quaternion.Euler(0, 0, 0);
        transform.localScale = new Vector3(1, 1, 1);

        var bound = new Bounds();
        var renderers = GetComponentsInChildren<Renderer>();
        if (renderers.Length != 0)
        {
            // 描画されていない最初の要素は飛ばす
            foreach (var rend in renderers)
            {
                // Seeding from the first enabled renderer keeps the default empty Bounds at the
                // origin out of the union. If no renderer is enabled, the collider gets zero size
                // at the origin.
                if (rend.enabled)
                {
                    bound = rend.bounds;
                    break;
                }
            }

            // 描画されている要素を内包
            foreach (var rend in renderers)
            {
                if (rend.enabled)
                {
                    bound.Encapsulate(rend.bounds);
                }
            }
        }

        var collider = gameObject.AddComponent<BoxCollider>();
        collider.center = bound.center;
        collider.size = bound.size;

        transform.position = tmpPosition;
        transform.rotation = tmpRotation;
        transform.localScale = tmpScale;
    }
}
