/*
 * Shows one ability card. Init picks the frame set for a leader, spell or other card and starts
 * cached loads of the frame, backing, glow and optional material for the card's rarity. It returns
 * a promise that resolves once those loads finish; the ability icon loads separately and is not
 * waited for. Locked, InUse and CanUnlockLeader feed UpdateState, which Init and each setter call
 * to switch between the locked grayscale look, the in-use look and the normal look. A material
 * copied per tab belongs to the tab and is destroyed on re-init without a material or on destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DalleNia.State;
using Sirenix.OdinInspector;
using DLC;
using RSG;

namespace DalleNia.UI.Menus
{
	public class CardTab : MonoBehaviour
	{
		[SerializeField]
		Sprite lockedFrame;
		[SerializeField]
		Image frame;
		[SerializeField]
		Image backing;
		[SerializeField]
		Image glow;
		[SerializeField]
		Image abilityIcon;
		[SerializeField]
		Image classIcon;
		[SerializeField]
		Image cardCounterFill;
		[SerializeField]
		Image upgradeFill;
		[SerializeField]
		Image upgradeLeader;
		[SerializeField]
		Image upgradeSupport;
		[SerializeField]
		GameObject detailsFrame;

		[SerializeField]
		TMPro.TMP_Text energyLabel;

		[SerializeField, ColorPalette("Glows")]
		Color[] glowColors;

		/// <summary>
		/// Kept from Init so ReadyForUpgrade can later read the attack type and rarity.
		/// </summary>
		GameAbilityData data;
		ViewAbilityData view;
		/// <summary>
		/// Per-tab copy of the cached rarity material, so setting _DistortTex changes this frame
		/// only and not the shared asset.
		/// </summary>
		Material frameMaterial;

		public bool Locked { get; private set; }
		public bool InUse { get; private set; }
		private bool CanUnlockLeader { get; set; }

		public IPromise Init(GameAbilityData data, ViewAbilityData view, bool locked = false)
		{
			var promises = new List<IPromise>();

			this.data = data;
			this.view = view;

			Locked = locked;

			// Read once per Init; SetLocked reuses it, so a locked tab whose character becomes
			// unlockable keeps its locked look until Init runs again.
			CanUnlockLeader = AccountManager.Current.CanUnlockCharacter((UnitName)data.unitId);

			CardDisplayData cardDisplayData;

			if (GameAbilityData.SpawnLeader(data.attackType))
				cardDisplayData = ClientData.Instance.cardDisplay.GetCardDisplay(CardDisplayData.FrameType.LEADER);

			else if (GameAbilityData.CastSpell(data.attackType))
				cardDisplayData = ClientData.Instance.cardDisplay.GetCardDisplay(CardDisplayData.FrameType.SPELL);

			else
				cardDisplayData = ClientData.Instance.cardDisplay.GetCardDisplay(CardDisplayData.FrameType.DEFAULT);

			// frames is indexed by rarity, so every frame set needs an entry for each rarity a
			// card can have.
			var rarityData = cardDisplayData.frames[data.rarity];


			promises.Add(DalleNiaCaching.frames.Get(rarityData.frame)
				.Then((spr) =>
				{
					frame.sprite = spr;
					return Promise.Resolved();
				}));

			promises.Add(DalleNiaCaching.backing.Get(rarityData.backing)
				.Then((spr) =>
				{
					backing.sprite = spr;
					return Promise.Resolved();
				}));

			if (rarityData.material != null && rarityData.material.isNotNull())
			{
				promises.Add(DalleNiaCaching.materials.Get(rarityData.material)
					.Then((mat) =>
					{
						if (rarityData.distortTexture != null && rarityData.distortTexture.isNotNull())
						{
							return DalleNiaCaching.textures.Get(rarityData.distortTexture)
								.Then((tex) =>
								{
									frameMaterial = new Material(mat);
									if (frameMaterial.HasProperty("_DistortTex"))
									{
										frameMaterial.SetTexture("_DistortTex", tex);
									}
									frame.material = frameMaterial;
									return Promise.Resolved();
								});
						}
						else
						{
							frameMaterial = new Material(mat);
							frame.material = frameMaterial;
							return Promise.Resolved();
						}
					}));
			}
			else if (frameMaterial != null)
			{
				// When the new rarity has no material, a copy left by an earlier Init is destroyed
				// and the frame goes back to its default material.
				Destroy(frameMaterial);

				frame.material = null;
			}
			promises.Add(DalleNiaCaching.frames.Get(cardDisplayData.glow)
				.Then((spr) =>
				{
					glow.sprite = spr;
					return Promise.Resolved();
				}));

			energyLabel.text = data.Energy(0).ToString();

			classIcon.sprite = ClientData.Instance.cardDisplay.classIcons[data.classType];

			// The icon load is not added to promises, so the returned promise can resolve before
			// the icon appears.
			if (view.sprite != null)
			{
				DalleNiaCaching.cardTextures.Get(view.sprite).Then(spr =>
				{
					abilityIcon.sprite = spr;
				});
			}


			// Safe to run before the loads finish, because it only sets overrideSprite and
			// grayscale, and overrideSprite takes precedence over whatever sprite arrives later.
			UpdateState();

			return Promise.All(promises);
		}

		public void ReadyForUpgrade(bool ready)
		{
			glow.gameObject.SetActive(ready);
			upgradeLeader.gameObject.SetActive(ready && GameAbilityData.SpawnLeader(data.attackType));
			upgradeSupport.gameObject.SetActive(ready && !GameAbilityData.SpawnLeader(data.attackType));
			// glowColors is indexed by the rarity value; for example, rarity 2 takes the third
			// palette color.
			glow.color = glowColors[(int)data.rarity];
			upgradeFill.gameObject.SetActive(ready);
		}

		public void SetLocked(bool locked)
		{
			Locked = locked;

			UpdateState();
		}

		public void SetInUse(bool inUse)
		{
			InUse = inUse;

			UpdateState();
		}

		private void UpdateState()
		{
			// A locked tab keeps its normal look when the account can already unlock the
			// character.
			if (Locked && !CanUnlockLeader)
			{
				if (detailsFrame != null)
				{
					detailsFrame.gameObject.SetActive(false);
				}

				frame.overrideSprite = lockedFrame;

				UIHelper.SetGrayscale(gameObject, true);
			}
			else if (InUse)
			{
				if (detailsFrame != null)
				{
					detailsFrame.gameObject.SetActive(true);
				}

				frame.overrideSprite = null;
				UIHelper.SetGrayscale(gameObject, false);
				// Applied after the tab-wide reset, so only the ability icon stays gray while the
				// card is in use.
				UIHelper.SetGrayscale(abilityIcon, true);
			}
			else
			{
				if (detailsFrame != null)
				{
					detailsFrame.gameObject.SetActive(true);
				}

				frame.overrideSprite = null;
				UIHelper.SetGrayscale(gameObject, false);
			}
		}

		private void OnDestroy()
		{
			if (frameMaterial != null)
			{
				Destroy(frameMaterial);
			}
		}
	}
}
