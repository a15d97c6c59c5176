/*
 * Plays the inherited click sound as a one-shot each time the Button on the same object is
 * clicked.
 */
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.UI.Menus
{
  [RequireComponent(typeof(Button))]
  public class ButtonSound : MenuSound
  {
    private void Awake()
    {
      GetComponent<Button>().onClick.AddListener(() => OnClick());
    }

    public void OnClick()
    {
      SFXManager.Instance.PlayOneShot(clickSfx);
    }
  }
}
