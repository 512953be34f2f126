/*
 * Drives two transforms from the eye tracker's head pose each frame. It eases a rotation target
 * toward the tracked head angles and a position target toward head movement since the first
 * sample. Each part has its own flag, and frames without a recent pose leave both unchanged.
 */
using UnityEngine;

namespace TobiiGazePointer
{
    public class HeadPoseController : MonoBehaviour
    {
        [Header("Parameter")] public float initRotateX = 24f;
        public float responsiveness = 10f; //値が大きいと、顔の動きに即反応する

        [SerializeField] private Transform headRotation;
        [SerializeField] private Transform headPosition;
        public bool headPoseEnable;
        public bool headPositionEnable;

        /// <summary>
        /// Stays null until the first recent pose while position tracking is on, and is never
        /// cleared afterwards, so later movement is measured from that first sample.
        /// </summary>
        private Vector3? _startPosition;

        void Update()
        {
            if (!headPoseEnable && !headPositionEnable)
            {
                return;
            }

            var headPose = Tobii.Gaming.TobiiAPI.GetHeadPose();
            if (headPose.IsRecent())
            {
                if (headPoseEnable)
                {
                    Vector3 euler = headPose.Rotation.eulerAngles;
                    // Adds initRotateX to the pitch and negates yaw and roll, which mirrors the
                    // head so turning right turns the target the other way.
                    Quaternion targetRotation = Quaternion.Euler(initRotateX + euler.x, euler.y * -1, euler.z * -1);

                    // The blend uses unscaled time, so it still moves when timeScale is 0; at 60
                    // fps with responsiveness 10 it moves about 17% of the way each frame.
                    headRotation.transform.localRotation = Quaternion.Lerp(
                        headRotation.transform.localRotation,
                        targetRotation,
                        Time.unscaledDeltaTime * responsiveness);
                }

                if (headPositionEnable)
                {
                    if (!_startPosition.HasValue)
                    {
                        // The first recent sample becomes the zero point for all later offsets.
                        _startPosition = headPose.Position;
                    }

                    Vector3 deltaPosition = headPose.Position - _startPosition.Value;
                    deltaPosition = new Vector3(deltaPosition.x * -1, deltaPosition.y, deltaPosition.z);

                    headPosition.transform.localPosition = Vector3.Lerp(
                        headPosition.transform.localPosition,
                        deltaPosition,
                        Time.unscaledDeltaTime * responsiveness);
                }
            }
        }
    }
}
