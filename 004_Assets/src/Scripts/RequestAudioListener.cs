using UnityEngine;

namespace DalleNia
{
    /// <summary>
    /// Used by mobile games so we get audio that doesn't come from the camera!
    /// </summary>
    public class RequestAudioListener : MonoBehaviour
    {
        AudioListener oldListener;
        /// <summary>
        /// Only the first AudioListener that FindObjectOfType returns is disabled before this
        /// object adds its own.
        /// </summary>
        void Awake()
        {
            //disable the old one, UNFORTUNATELY we have no way (that I know of) to restore its original state
            oldListener = FindObjectOfType<AudioListener>();
            if (oldListener != null)
            {
                oldListener.enabled = false;
            }
            
            //bring in the new one
            gameObject.AddComponent<AudioListener>();
        }

        /// <summary>
        /// The old listener is re-enabled on destroy even if it was already disabled before Awake.
        /// </summary>
        void OnDestroy()
        {
            if (oldListener != null)
            {
                oldListener.enabled = true;
            }
        }
    }
}
