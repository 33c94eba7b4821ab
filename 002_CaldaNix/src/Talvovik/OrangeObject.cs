using UnityEngine;

namespace Talvovik
{
    /// <summary>
    /// The SDK's scene object; its coroutines carry every request. OrangeImpl.Init creates it.
    /// </summary>
    public class OrangeObject : MonoBehaviour
    {
        public const string OBJECT_NAME = "OrangeObject";

        private static OrangeObject instance;

        public static OrangeObject GetInstance()
        {
            return instance;
        }

        void Awake()
        {
            instance = this;
            // Requests and the heartbeat outlive scene loads.
            DontDestroyOnLoad(gameObject);
        }
    }
}
