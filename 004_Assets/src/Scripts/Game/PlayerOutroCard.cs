/*
 * Outro panel card for one team: setting Color also tints the backing image, and Init loads unit
 * dialog sprites asynchronously into the matching icons.
 */
using DLC;
using Sirenix.OdinInspector;
using DalleNia.Shared;
using UnityEngine;
using UnityEngine.UI;

public class PlayerOutroCard : MonoBehaviour
{
	public Text playerName;
	public Text clanName;
	public Image[] icons;
	public Image backing;

    [HideInInspector]
    [SerializeField]
    private Color color_;

    [ShowInInspector]
    public Color Color
    {
        get
        {
            return color_;
        }

        set
        {
            color_ = value;
            backing.color = color_;
        }
    }

    public void Init(DalleNia.Shared.Team team)
    {
        // Bounded by both icons and team.Units, so extra icons stay unchanged and extra units are
        // ignored.
        for (int i = 0; i < icons.Length; i++)
        {
            if (i < team.Units.Length)
            {
                if (DalleNia.StaticData.Instance.unit(team.Units[i]).viewData.dialogSprite != null)
                {
                    int index = i;
                    DalleNia.DalleNiaCaching.cardTextures.Get(DalleNia.StaticData.Instance.unit(team.Units[i]).viewData.dialogSprite).Then(
                        (spr) => {
                        icons[index].sprite = spr;
                    });
                }
            }
        }       
    }
}
