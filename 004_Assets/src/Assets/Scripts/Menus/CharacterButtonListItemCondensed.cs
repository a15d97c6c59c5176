/*
 * Compact character entry built on CharacterButton. Init runs the base setup, then shows either
 * the locked image for an empty slot or three small mod buttons and the unit's name. numOfTokens
 * switches between the locked, token-progress and ready-to-unlock looks from a token count.
 * FadeCharButtonListItem dims every child image.
 */
using UnityEngine;
using UnityEngine.UI;
using DalleNia.Shared;
using System.Linq;
using DalleNia.State;

namespace DalleNia.UI.Menus
{
	public class CharacterButtonListItemCondensed : CharacterButton
	{
		public Text titleText;
		public RectTransform snapOnObj;
		public GameObject modButtonPrefab;

		const int NUM_MODS_SLOTS = 3;
		public Image lockedImage;
		public Image tokenImage, tokenImageBG;
		public Text tokenAmount;
        public Button unlockButton;

		void Awake()
		{

		}

		public void Init(UnitStatic unit, int team, int character, ModButton.OnSelectDelegate ModBtn_OnSelect)
		{
			Init(unit, team, character);

			tokenImageBG.gameObject.SetActive(false);
			icon.color = Color.white; //set to default color, until tokens set otherwise

			if (unit == null)
			{
				ClientUtils.DestroyChildren(snapOnObj);

				lockedImage.gameObject.SetActive(true);
			}
			else
			{
				lockedImage.gameObject.SetActive(false);
				LoadMods(unit, ModBtn_OnSelect);
                titleText.text = unit.Name();
			}



		}

		/// <summary>
		/// Zero tokens blacks out the icon; any other count dims it and shows the token badge.
		/// Below the total, the label reads for example "3 / 10"; at or above the total, the label
		/// hides and the unlock button shows.
		/// </summary>
		public void numOfTokens(int tokens, int total)
		{
			if (tokens == 0)
			{
				ClientUtils.DestroyChildren(snapOnObj);

				lockedImage.gameObject.SetActive(true);

				icon.gameObject.SetActive(true);
				icon.color = Color.black;
			}
			else
			{
				ClientUtils.DestroyChildren(snapOnObj);

				lockedImage.gameObject.SetActive(false);

				tokenImage.gameObject.SetActive(true);
				tokenImageBG.gameObject.SetActive(true);

				icon.gameObject.SetActive(true);
				icon.color = new Color(0.4f, 0.4f, 0.4f, 0.85f);

                if (tokens < total)
                {
                    unlockButton.gameObject.SetActive(false);

                    tokenAmount.gameObject.SetActive(true);
                    tokenAmount.text = tokens + " / " + total;
                }
                else
                {
                    unlockButton.gameObject.SetActive(true);

                    tokenAmount.gameObject.SetActive(false);
                }
			}
		}

		public void FadeCharButtonListItem(bool fade)
		{
			// Target alpha is 1, or 0.75 when fading; each child Image crossfades over one second
			// of scaled time.
			float fadeThreshold = 1f;
			if (fade)
			{
				fadeThreshold = 0.75f;
			}

			foreach (Image sprite in GetComponentsInChildren<Image>())
			{
				sprite.CrossFadeAlpha(fadeThreshold, 1f, false);
			}
		}

		public void LoadMods(UnitStatic unit, ModButton.OnSelectDelegate ModBtn_OnSelect)
		{
			// Old buttons are destroyed and three new ones are created on every call.
			ClientUtils.DestroyChildren(snapOnObj);

			for (int i = 0; i < NUM_MODS_SLOTS; i++)
			{
				var modButtonObj = Instantiate(modButtonPrefab);

				modButtonObj.transform.SetParent(this.snapOnObj.transform);
				modButtonObj.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

				float xOffset = 63f;
				float yOffset = 107f;
				// Positions alternate low, high, low: i=0 gives (-63, 0), i=1 gives (0, 107) and
				// i=2 gives (63, 0).
				modButtonObj.transform.localPosition = new Vector3(-xOffset + i * xOffset, (i % 2) * yOffset, 0);

				ModButton mod = modButtonObj.GetComponent<ModButton>();

                if (unit && AccountManager.Current.Characters.ContainsKey((UnitName)unit.gameData.ID))
                {
                    // Indexed by slot number i, so the unit needs one ability for each of the
                    // three slots.
                    var tokenSnapOns = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities
                        .Where(x => x.gameData.unitId == (int)unit.unitId && x.gameData.Energy(0) != 0).ToArray();

                    var myCharacter = AccountManager.Current.Characters[(UnitName)unit.gameData.ID];

					SnapOn snap = null;

					bool hasCard = false;

					if (AccountManager.Current.snapOns.ContainsKey((int)tokenSnapOns[i].abilityId))
					{
						snap = AccountManager.Current.snapOns[(int)tokenSnapOns[i].abilityId];

						hasCard = true;
					}
					else
					{
						snap = new SnapOn((int)tokenSnapOns[i].abilityId, 0);
					}

					// Rarity is forced to BASIC here, whatever rarity the owned snap-on has.
					var gameData = GameAbilityData.Get(snap.snapOnID, snap.level, Rarity.BASIC);

					mod.Init(gameData, 0, (int)unit.unitId, i, locked:false);

                    mod.HideDetails();

                    // Only owned cards are wired to the selection handler.
                    if (hasCard && ModBtn_OnSelect != null)
					{
						mod.OnSelect += ModBtn_OnSelect;
                    }
                }
                else
                {
                    // Characters missing from the account get empty buttons with null ability
                    // data.
                    mod.Init((GameAbilityData)null, 0, 0, i, locked: false);

                    mod.HideDetails();
                }
			}
		}
    }
}
