using UnityEngine;

namespace DalleNia.UI
{
    public class Lerper : MonoBehaviour
    {
        public Vector3 origin;
        public Vector3 target;
        public float amount;

        void LateUpdate()
        {
            transform.localPosition = Vector3.Lerp(origin, target, amount);
        }
    }
}
