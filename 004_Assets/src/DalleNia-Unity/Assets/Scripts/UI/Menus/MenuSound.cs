using UnityEngine;

namespace DalleNia.UI.Menus
{
  public abstract class MenuSound : MonoBehaviour
  {
    [SerializeField]
    protected AudioClip clickSfx;
  }
}
