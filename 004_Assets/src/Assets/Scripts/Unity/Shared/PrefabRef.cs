using System;
using DLC;
using UnityEngine;

namespace DalleNia {
    [Serializable] public class PrefabRef : ObjectRef<GameObject> {}
}
