using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using DalleNia.Shared;
using DalleNia.State;

namespace DalleNia.UI
{
    /// <summary>
    /// Reference to a <see cref="Color"/> object. This lets us swap values that
    /// would otherwise be set by each instance.
    /// </summary>
    [HideMonoScriptAttribute]
    [CreateAssetMenu(menuName = "DalleNia/UI/ColorRef")]
    public class ColorRef : ScriptableObject
    {
        /// <summary>
        /// Hidden because the inspector shows this same value through the Value property below.
        /// </summary>
        [SerializeField, HideInInspector]
        private Color value_ = Color.white;

        /// <summary>
        /// Actual color if this reference was deserialized.
        /// </summary>
        [ShowInInspector]
        public Color Value
        {
            get { return value_; }
            set
            {
                if (value_ != value)
                {
                    value_ = value;
                }
            }
        }

        /// <summary>
        /// Reads Value on the argument, so converting a null ColorRef throws NullReferenceException
        /// instead of giving a default color.
        /// </summary>
        public static implicit operator Color(ColorRef value)
        {
            return value.Value;
        }
    }
}
