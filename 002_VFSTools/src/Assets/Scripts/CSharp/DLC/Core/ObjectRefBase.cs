using System;

namespace DLC
{
    [Serializable]
    public abstract class ObjectRefBase
    {
        public string guid;

        public bool isNull()
        {
            return string.IsNullOrEmpty(guid);
        }

        public bool isNotNull()
        {
            return !isNull();
        }

        public static implicit operator bool(ObjectRefBase objRef)
        {
            return !ReferenceEquals(objRef, null) && objRef.isNotNull();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ObjectRefBase;
            return !ReferenceEquals(other, null) && other.GetType() == GetType() && other.guid == guid;
        }

        public override int GetHashCode()
        {
            return guid != null ? guid.GetHashCode() : 0;
        }
    }
}
