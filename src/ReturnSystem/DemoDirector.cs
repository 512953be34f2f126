/*
 * Exposes a public return callback whose only action is writing a log message.
 */
using UnityEngine;

namespace ReturnSystem
{
    public class DemoDirector : MonoBehaviour
    {
        public void OnReturnTo()
        {
            Debug.Log("シーンのリターン処理を書いてください。");
        }
    }
}
