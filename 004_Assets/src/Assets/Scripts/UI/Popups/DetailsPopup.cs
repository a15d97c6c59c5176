/*
 * Shows one unit's details: its name, level, portrait, three ability cards, the selected card's
 * stats and costs, and its deploy, super and leader-bonus buttons. Init filters the unit's
 * abilities, fills the header through SelectUnit and the cards through ReloadMods; picking a card
 * runs ReloadMod, which rebuilds the stat rows and costs. Upgrading takes two calls to
 * UpgradeCard: the first previews upgraded stats and lifts the relevant objects above an overlay
 * by adding canvas components recorded in priorityObjects. The second runs UpgradeCardCo, which
 * sends the server command, loads the new card data into a hidden preload button, animates the
 * change and ends in CancelUpgrade, which removes those components.
 */
using DG.Tweening;
using DLC;
using Localization;
using RSG;
using Sirenix.OdinInspector;
using DalleNia.Events;
using DalleNia.Server;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.Tooltips;
using DalleNia.UI.Menus;
using DalleNia.UI.Popups.States;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityCommon.Singleton;
using UnityEngine;
using UnityCommon.Util;
using UnityEngine.UI;

namespace DalleNia.UI.Popups
{
	public class DetailsPopup : PopupBehaviour<DetailsPopupState>
	{
		/// <summary>
		/// A concrete non-generic subclass so Unity can serialize the Rarity-to-Color map in the
		/// inspector; ReloadMod uses it to tint the rarity label.
		/// </summary>
		[Serializable]
		public class RarityColorsDict : UDictionary<Rarity, Color>
		{
		}

		private const int NUM_MODS_SLOTS = 3;

		private const int NUM_TEAM_SLOTS = 3;

		private const string INVALID_CURRENCY_FORMAT = "<color=red>{0}</color>";

		public Action onClose;

		public GameObject modPrefab;

		[SerializeField]
		private RectTransform equippedModListObj;

		[SerializeField]
		private TMPro.TMP_Text characterNameLabel;

		[SerializeField]
		private TMPro.TMP_Text armourLabel;

		[SerializeField]
		private TMPro.TMP_Text levelLabel;

		[SerializeField]
		private TMPro.TMP_Text abilityName;

		[SerializeField]
		private TMPro.TMP_Text descriptionLabel;

		[SerializeField]
		private TMPro.TMP_Text rarityTitle;

		[SerializeField]
		private TMPro.TMP_Text rarityLabel;

		[SerializeField]
		private TMPro.TMP_Text classLabel;

		[SerializeField]
		private TMPro.TMP_Text levelUpgradeCost;

		[SerializeField]
		private TMPro.TMP_Text levelUpgradeLabel;

		[SerializeField]
		private TMPro.TMP_Text rarityUpgradeLabel;

		[SerializeField]
		private TMPro.TMP_Text rarityUpgradeCost;

		[SerializeField]
		private Image classIcon;

		[SerializeField]
		private Image profileIcon;

		[SerializeField]
		private TMPro.TMP_Text rarityButtonLabel;

		[SerializeField]
		private TMPro.TMP_Text upgradeButtonLabel;

		public Button levelUpgradeButton;

		public Button rarityUpgradeButton;

		public GameObject cancelOvelayButton;

		public GameObject rarityLabelHolder;

		public GameObject rarityUpgradeArrow;

		public GameObject statHolderObj;

		public GameObject modStatPrefab;

		[BoxGroup("Stats", true, false, 0)]
		public ModStatBase[] stats;

		public Image[] selectionLines;

		/// <summary>
		/// The three card buttons built in Awake; a button's list index is its slot index, also
		/// used for selectionLines.
		/// </summary>
		private List<UpgradableModButton> modButtons;

		[SerializeField]
		[BoxGroup("Triggered Abilities", true, false, 0)]
		private TriggerAbilityButton deployBonusButton;

		[SerializeField]
		[BoxGroup("Triggered Abilities", true, false, 0)]
		private TriggerAbilityButton superAbilityButton;

		[SerializeField]
		[BoxGroup("Triggered Abilities", true, false, 0)]
		private TriggerAbilityButton leaderBonusButton;

		private UnitStatic selectedUnit;

		/// <summary>
		/// Set to -1 by SelectUnit and passed to every card's Init, so SelectUnit must run before
		/// ReloadMods.
		/// </summary>
		private int currentCharacter;

		/// <summary>
		/// Slot index of the selected card, found by ReloadMod and passed as the slot id when the
		/// card is re-initialised after an upgrade.
		/// </summary>
		private int selectedMod;

		/// <summary>
		/// Preview flags for the two-step upgrade: false means the next UpgradeCard call only shows
		/// upgraded stats, true means it confirms and runs the upgrade.
		/// </summary>
		private bool showLevelUpgradeStats;

		private bool showRarityUpgradeStats;

		[SerializeField]
		private GameObject leaderInfoPopupPrefab;

		[SerializeField]
		private GameObject cardLevelParticle;

		[SerializeField]
		private GameObject leaderBonusUnlockParticle;

		[SerializeField]
		private GameObject statLevelParticle;

		[SerializeField]
		private AudioClip cardLevelSound;

		[SerializeField]
		private AudioClip cardUpgradeSound;

		[SerializeField]
		private AudioClip statLevelSound;

		[SerializeField]
		private AudioClip leaderBonusUnlockedSound;

		/// <summary>
		/// At most one ability info popup is kept; CreateInfoPopup closes the previous one before
		/// making a new one.
		/// </summary>
		private LeaderAbilityInfoPopup currentPopup;

		public RarityColorsDict rarityColors;

		[SerializeField]
		private ClassIconsDict classIcons = new ClassIconsDict();

		/// <summary>
		/// Stat rows built from valid stats of the selected card; the empty filler rows added by
		/// ReloadMod are not in this list, so upgrade previews and animations skip them.
		/// </summary>
		private List<UIModStat> currentStats = new List<UIModStat>();

		/// <summary>
		/// The unit's abilities whose energy at index 0 is non-zero, in static data order;
		/// ReloadMods reads it by slot index.
		/// </summary>
		private AbilityStatic[] abilities;

		/// <summary>
		/// For each object lifted above the upgrade overlay, the components added to it, so
		/// ResetPriorityObj can destroy exactly those and leave components the object already had.
		/// </summary>
		private Dictionary<GameObject, List<UnityEngine.Object>> priorityObjects = new Dictionary<GameObject, List<UnityEngine.Object>>();

		private UpgradableModButton selectedModButton;

		/// <summary>
		/// Hidden card instance that loads the upgraded card data before the animation, so the
		/// visible card can animate from old values to new.
		/// </summary>
		private UpgradableModButton preloadButton;

		private void Awake()
		{
			// Skip all setup outside play mode.
			if (!Application.isPlaying)
			{
				return;
			}
			// Clears any children under the card list before the three cards are created.
			equippedModListObj.DestroyChildren();
			rarityUpgradeArrow.SetActive(false);
			rarityButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_RARITY");
			upgradeButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_UPGRADE");
			modButtons = new List<UpgradableModButton>();
			for (int i = 0; i < 3; i++)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(modPrefab);
				gameObject.transform.SetParent(equippedModListObj.transform);
				gameObject.transform.localScale = Vector3.one;
				gameObject.transform.localPosition = Vector3.zero;
				UpgradableModButton component = gameObject.GetComponent<UpgradableModButton>();
				component.OnSelect += OnModSelected;
				modButtons.Add(component);
			}
			// The preload button is parented to the popup root rather than the card list and stays
			// inactive, so it never takes a slot.
			preloadButton = UnityEngine.Object.Instantiate(modPrefab, base.transform).GetComponent<UpgradableModButton>();
			preloadButton.gameObject.SetActive(value: false);
		}

		private void OnDestroy()
		{
			// Frees assets no longer referenced once the popup is gone, such as the loaded
			// portrait sprite.
			Resources.UnloadUnusedAssets();
		}

		public override void Init(DetailsPopupState state)
		{
			base.Init(state);
			UnitStatic unit = state.Unit;
			int modSelected = state.ModSelected;
			if (unit != null)
			{
				// Abilities must be set before SelectUnit, because UpdateUnitLevel reads them to
				// find the character card.
				abilities = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where((AbilityStatic x) => x.gameData.unitId == (int)unit.unitId && x.gameData.Energy(0) != 0).ToArray();
				SelectUnit(unit);
				// modSelected is compared with each card's ability ID, not with a slot index; -1
				// makes ReloadMods select the first slot.
				ReloadMods(abilities, modSelected);
			}
			for (int i = 0; i < modButtons.Count; i++)
			{
				UpgradableModButton btn = modButtons[i];
				// Names each button by its slot number.
				btn.name = i.ToString();
				CanvasGroup btnGroup = btn.gameObject.GetComponent<CanvasGroup>();
				btnGroup.alpha = 0f;
				btn.gameObject.transform.localScale = new Vector3(1.2f, 1.2f, 1f);
				// Entrance animation: each card starts invisible at 1.2 scale and shrinks to 1
				// over 0.35 s, with its alpha set to 1 only when its tween starts; the delay is
				// 0.45 + i × 0.1, so slots start at 0.45, 0.55 and 0.65 s.
				Tweener tweener = btn.gameObject.transform.DOScale(1f, 0.35f).SetDelay(0.45f + (float)i * 0.1f).OnStart(delegate
				{
					btnGroup.alpha = 1f;
				});
			}
			if (this.onClose != null)
			{
				onClose = (Action)Delegate.Combine(onClose, this.onClose);
			}
		}

		/// <summary>
		/// Fills the three slots in order from abilities; a slot whose ability is null is
		/// initialised empty. Selection happens inside InitMod when an ID matches, or here on slot
		/// 0 when modSelected is -1.
		/// </summary>
		public void ReloadMods(AbilityStatic[] abilities, int modSelected = -1)
		{
			for (int i = 0; i < modButtons.Count; i++)
			{
				if (abilities[i] != null)
				{
					InitMod(abilities[i], modButtons[i], modSelected, i);
				}
				else
				{
					InitMod(null, modButtons[i], modSelected, i);
				}
			}
			if (modSelected == -1)
			{
				OnModSelected(modButtons[0]);
			}
		}

		/// <summary>
		/// Builds a card from the player's owned copy of the ability, or from a level-0 default
		/// when the player doesn't own it, and returns the promise from the button's Init so
		/// callers can wait for loading. For the preload button it only loads data; it doesn't
		/// activate it, lock dragging or change the selection.
		/// </summary>
		public IPromise InitMod(AbilityStatic ability, UpgradableModButton btn, int modSelected = -1, int slotId = -1, bool upgrade = false)
		{
			IPromise result = null;
			if (ability != null)
			{
				if (btn != preloadButton)
				{
					btn.gameObject.SetActive(value: true);
				}
				SnapOn snapOn = null;
				if (AccountManager.Current.snapOns.ContainsKey((int)ability.abilityId))
				{
					snapOn = AccountManager.Current.GetSnapOn((int)ability.abilityId);
				}
				else
				{
					snapOn = new SnapOn((int)ability.abilityId, 0);
				}
				GameAbilityData gameData = GameAbilityData.Get(snapOn.snapOnID, snapOn.level, snapOn.rarity);
				result = btn.Init(gameData, 0, currentCharacter, slotId);
				if (btn != preloadButton)
				{
					btn.DisableDrag(true);
					btn.DisableUpgradeBtn();
					// Refreshes the detail panel only for the card whose ability ID matches
					// modSelected; upgrade is passed on so newly unlocked bonuses play their
					// effect.
					if (btn.GameData.ID == modSelected)
					{
						ReloadMod(btn, upgrade);
					}
				}
			}
			else
			{
				result = btn.Init(null, 0, 0, -1);
			}
			return result;
		}

		public void SelectUnit(UnitStatic unit)
		{
			if (!(unit == null))
			{
				selectedUnit = unit;
				// Labels use localization keys built from the unit id: the id itself for the name
				// and "<id>_EQUIPMENT" for the armour text.
				characterNameLabel.text = unit.unitId.ToString().Localize_Get();
				armourLabel.text = $"{unit.unitId}_EQUIPMENT".Localize_Get();
				UpdateUnitLevel();
				// The portrait loads asynchronously; the rest of the header is set at once.
				StartCoroutine(LoadUnitCo(unit));
				currentCharacter = -1;
			}
		}

		private void UpdateUnitLevel()
		{
			// The unit level shown is the level of the first ability for which SpawnLeader is
			// true, taken from the player's copy or 0 when none is owned. It is called again after
			// a successful upgrade.
			AbilityStatic abilityStatic = abilities.Where((AbilityStatic x) => GameAbilityData.SpawnLeader(x.gameData.attackType)).FirstOrDefault();
			SnapOn snapOn = null;
			if (AccountManager.Current.snapOns.ContainsKey((int)abilityStatic.abilityId))
			{
				snapOn = AccountManager.Current.GetSnapOn((int)abilityStatic.abilityId);
			}
			else
			{
				snapOn = new SnapOn((int)abilityStatic.abilityId, 0);
			}
			levelLabel.text = (string)new LocalizedString("MENU_LEVEL", new object[] { snapOn.level });
		}

		private IEnumerator LoadUnitCo(UnitStatic unit)
		{
			// The portrait stays hidden until its sprite has loaded, and stays hidden for good
			// when the unit has no sprite reference.
			profileIcon.gameObject.SetActive(value: false);
			if (unit.viewData.profileSprite == null || unit.viewData.profileSprite.isNull())
			{
				yield break;
			}
			WaitForObjLoadRequest<Sprite> request = new WaitForObjLoadRequest<Sprite>(unit.viewData.profileSprite);
			yield return request;
			profileIcon.sprite = request.Result;
			profileIcon.gameObject.SetActive(value: true);
		}

		/// <summary>
		/// Makes button the selected card and rebuilds the panel from its data: upgrade buttons,
		/// stat rows, costs, labels, bonus buttons and the slot selection line.
		/// </summary>
		private void ReloadMod(ModButton button, bool upgrade = false)
		{
			selectedModButton = (button as UpgradableModButton);
			// Each upgrade button is hidden once that track is maxed; the level button is also
			// disabled when the player lacks the tokens for the next level.
			levelUpgradeButton.gameObject.SetActive(!button.GameData.LevelMaxed());
			rarityUpgradeButton.gameObject.SetActive(!button.GameData.RarityMaxed());
			levelUpgradeButton.interactable = AccountManager.Current.HasTokensForLevel(button.GameData, button.GameData.level);
			GameAbilityData gameData = button.GameData;
			// Old stat rows are destroyed and the list cleared before rebuilding, so only the new
			// card's rows are kept in currentStats.
			statHolderObj.transform.DestroyChildren();
			currentStats.Clear();
			for (int i = 0; i < stats.Length; i++)
			{
				ModStatBase.ModStatInfo info = stats[i].GetInfo(gameData);
				if (info.valid)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(modStatPrefab);
					gameObject.transform.SetParent(statHolderObj.transform, worldPositionStays: false);
					gameObject.transform.localScale = Vector3.one;
					UIModStat component = gameObject.GetComponent<UIModStat>();
					component.Init(info, showUpgrade: false);
					if (component.ShowInfoButton)
					{
						// Attack-effect stats get a hover tooltip on their info button; every
						// other stat opens the unit info popup when that button is clicked.
						bool flag = component.statInfo.stat is ModStatAttackEffect;
						if (!flag)
						{
							component.infoButtonClicked += ShowStatUnitInfoPopup;
						}
						else
						{
							LocalizedString info2 = (LocalizedString)"";
							List<GameAbilityData.StatusEffectData> statusEffectsData = component.statInfo.GameData.statusEffectsData;
							foreach (GameAbilityData.StatusEffectData statusEffectData in statusEffectsData)
							{
								if ((statusEffectData.effect & GameAbilityData.StatusEffect.SLOW) != 0)
								{
									// A SLOW modifier is a speed multiplier shown as a percentage
									// reduction: modifier 0.7 rounds to 0.70 and gives (1 − 0.70)
									// × 100 = 30. If several SLOW entries exist, the last one sets
									// the tooltip.
									double value = (1.0 - Math.Round(statusEffectData.modifier, 2)) * 100.0;
									info2 = new LocalizedString("ATTACK_EFFECT_" + component.statInfo.GameData.abilityElements + "_" + statusEffectData.effect + "_DESC", new object[] { value, statusEffectData.duration });
								}
							}
							DalleNiaTooltip.AddTooltip(component.infoButton.gameObject, info2, null);
						}
					}
					currentStats.Add(component);
				}
			}
			// Pads the stat area with empty rows until it has three children, so the layout keeps
			// its size for cards with fewer valid stats.
			while (statHolderObj.transform.childCount < 3)
			{
				GameObject gameObject2 = UnityEngine.Object.Instantiate(modStatPrefab);
				gameObject2.transform.SetParent(statHolderObj.transform, worldPositionStays: false);
				gameObject2.transform.localScale = Vector3.one;
				UIModStat component2 = gameObject2.GetComponent<UIModStat>();
				component2.Empty();
			}
			int levelUpgradeCurrencyCost = GameConstants.GetLevelUpgradeCurrencyCost(button.GameData.level);
			int num = button.GameData.AdvancementTokensRequired();
			// Costs are shown in red when the player can't afford them: the level cost in currency
			// by current level, the rarity cost in advancement tokens.
			levelUpgradeCost.text = string.Format(AccountManager.Current.HasCurrencyForLevel(button.GameData, button.GameData.level) ? "{0}" : "<color=red>{0}</color>", ClientUtils.Format(levelUpgradeCurrencyCost));
			rarityUpgradeCost.text = string.Format(AccountManager.Current.CanUpgradeRarity(button.GameData, button.GameData.rarity) ? "{0}" : "<color=red>{0}</color>", ClientUtils.Format(num));
			abilityName.text = button.GameData.Name;
			rarityLabel.text = button.GameData.RarityName;
			rarityLabel.color = rarityColors[button.GameData.rarity];
			classLabel.text = gameData.ClassName;
			descriptionLabel.text = button.GameData.Description;
			RefreshLeaderBonuses(button, upgrade);
			classIcon.sprite = classIcons[button.GameData.classType];
			// Marks the slot holding button and turns on only that slot's selection line.
			for (int j = 0; j < 3; j++)
			{
				if (modButtons[j] == button)
				{
					selectedMod = j;
					selectionLines[j].gameObject.SetActive(value: true);
				}
				else
				{
					selectionLines[j].gameObject.SetActive(value: false);
				}
			}
		}

		private void OnModSelected(ModButton button)
		{
			ReloadMod(button);
		}

		/// <summary>
		/// Shows the deploy, super and leader-bonus abilities of the unit this card spawns, at the
		/// card's level and rarity. Each button's Unlocked state is read before and after its Init;
		/// with playParticles set, every button whose state changed gets a particle and one sound
		/// plays.
		/// </summary>
		private void RefreshLeaderBonuses(ModButton button, bool playParticles = false)
		{
			GameAbilityData gameData = button.GameData;
			UnitStatic unitStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allUnits.units.FirstOrDefault((UnitStatic x) => x.gameData.ID == button.GameData.spawnUnitId);
			if (unitStatic != null)
			{
				List<TriggerAbilityButton> list = new List<TriggerAbilityButton>();
				bool unlocked = false;
				if (unitStatic.spawnAbilityId != 0)
				{
					unlocked = deployBonusButton.Unlocked;
					deployBonusButton.Init(GameAbilityData.Get((int)unitStatic.spawnAbilityId, gameData.level, gameData.rarity));
					if (unlocked != deployBonusButton.Unlocked)
					{
						list.Add(deployBonusButton);
					}
				}
				// A button is hidden when the unit has no ability of that kind.
				deployBonusButton.gameObject.SetActive(unitStatic.spawnAbilityId != AbilityId.NONE);
				if (unitStatic.chargeAbilityId != 0)
				{
					unlocked = superAbilityButton.Unlocked;
					superAbilityButton.Init(GameAbilityData.Get((int)unitStatic.chargeAbilityId, gameData.level, gameData.rarity));
					if (unlocked != superAbilityButton.Unlocked)
					{
						list.Add(superAbilityButton);
					}
				}
				superAbilityButton.gameObject.SetActive(unitStatic.chargeAbilityId != AbilityId.NONE);
				if (unitStatic.leaderBonusId != 0)
				{
					LeaderBonusStatic leaderBonusStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allLeaderBonuses.leaderBonuses.FirstOrDefault((LeaderBonusStatic x) => x.gameData.ID == (int)unitStatic.leaderBonusId);
					unlocked = leaderBonusButton.Unlocked;
					leaderBonusButton.Init(leaderBonusStatic, gameData.level, gameData.rarity);
					if (unlocked != leaderBonusButton.Unlocked)
					{
						list.Add(leaderBonusButton);
					}
				}
				leaderBonusButton.gameObject.SetActive(unitStatic.leaderBonusId != 0);
				if (playParticles && list.Count > 0)
				{
					foreach (TriggerAbilityButton item in list)
					{
						GameObject gameObject = UnityEngine.Object.Instantiate(leaderBonusUnlockParticle, item.gameObject.transform, worldPositionStays: false);
						(gameObject.transform as RectTransform).anchoredPosition = new Vector2(0f, 0f);
						gameObject.AddComponent<ParticleDestroyer>();
						UIParticleSorter uIParticleSorter = gameObject.AddComponent<UIParticleSorter>();
						uIParticleSorter.offset = 1;
					}
					SingletonBehaviour<SFXManager>.Instance.PlayOneShot(leaderBonusUnlockedSound);
				}
			}
			else
			{
				// When no unit matches the card's spawn unit, all three buttons are marked locked
				// but their visibility is left as it was.
				deployBonusButton.SetUnlocked(unlocked: false);
				superAbilityButton.SetUnlocked(unlocked: false);
				leaderBonusButton.SetUnlocked(unlocked: false);
			}
		}

		public void OnTriggerAbilitySelected(TriggerAbilityButton button)
		{
			LeaderAbilityInfoPopup leaderAbilityInfoPopup = CreateInfoPopup(button.transform.position);
			// The info popup is placed at the button's screen position, found with the UI camera.
			leaderAbilityInfoPopup.Init(button, SingletonBehaviour<UICamera>.Instance.Camera.WorldToScreenPoint(button.transform.position));
			leaderAbilityInfoPopup.Open();
		}

		private LeaderAbilityInfoPopup CreateInfoPopup(Vector3 worldPos)
		{
			if (currentPopup != null)
			{
				currentPopup.Close();
			}
			// The new popup is a child of this popup and becomes the one closed by the next call
			// or by HideStatInfoPopup.
			LeaderAbilityInfoPopup component = UnityEngine.Object.Instantiate(leaderInfoPopupPrefab, base.transform, worldPositionStays: false).GetComponent<LeaderAbilityInfoPopup>();
			currentPopup = component;
			return component;
		}

		/// <summary>
		/// Two-step upgrade. The first call for a track only previews the upgraded stats; a second
		/// call for the same track confirms it and starts UpgradeCardCo. When the player can't
		/// afford it, a currency popup shows and nothing else happens.
		/// </summary>
		public void UpgradeCard(bool upgradeRarity)
		{
			if (selectedModButton != null)
			{
				if (upgradeRarity && !AccountManager.Current.CanUpgradeRarity(selectedModButton.GameData, selectedModButton.GameData.rarity))
				{
					PopupManager.ShowInsufficientCurrencyPopup(Currency.AdvancementTokens);
					return;
				}
				if (!upgradeRarity && !AccountManager.Current.CanUpgradeLevel(selectedModButton.GameData, selectedModButton.GameData.level))
				{
					PopupManager.ShowInsufficientCurrencyPopup(Currency.Gold, null, Close);
					return;
				}
			}
			// While the upgrade overlay is shown, the back button cancels the upgrade instead of
			// doing its usual action.
			UIManager.BackButtonHelper.Register(CancelUpgrade, gameObject);
			SingletonBehaviour<EventManager>.Instance.Send(new ButtonClickedEvent("DetailsPopup_UpgradeCard"));
			cancelOvelayButton.SetActive(value: true);
			// Switching tracks resets the other track's flag: after a level preview, a rarity call
			// clears showLevelUpgradeStats and shows a fresh rarity preview, so a track never
			// confirms on its first call.
			showLevelUpgradeStats = (showLevelUpgradeStats && !upgradeRarity);
			showRarityUpgradeStats = (!showRarityUpgradeStats ? false : upgradeRarity);
			if (superAbilityButton.Unlocked)
			{
				BringObjToFront(superAbilityButton.gameObject);
			}
			if (!upgradeRarity)
			{
				upgradeButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_CONFIRM");
				BringObjToFront(levelUpgradeButton.gameObject, interactable: true);
				if (!showLevelUpgradeStats)
				{
					showLevelUpgradeStats = true;
					foreach (UIModStat currentStat in currentStats)
					{
						currentStat.ShowUpgradeStats(show: true);
					}
				}
				else
				{
					StartCoroutine(UpgradeCardCo(upgradeRarity));
				}
			}
			else
			{
				rarityUpgradeArrow.SetActive(value: true);
				rarityButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_CONFIRM");
				BringObjToFront(rarityUpgradeButton.gameObject, interactable: true);
				BringObjToFront(rarityLabelHolder);
				if (!showRarityUpgradeStats)
				{
					showRarityUpgradeStats = true;
					foreach (UIModStat currentStat2 in currentStats)
					{
						currentStat2.ShowUpgradeStats(show: true, rarity: true);
					}
				}
				else
				{
					StartCoroutine(UpgradeCardCo(upgradeRarity));
				}
			}
			// Only stats that change with this upgrade, or that have more info to show, are lifted
			// above the overlay.
			foreach (UIModStat currentStat3 in currentStats)
			{
				if (currentStat3.GetUpgradeValue(upgradeRarity) != 0f || currentStat3.statInfo.showMoreInfo)
				{
					BringObjToFront(currentStat3.gameObject);
				}
			}
			BringObjToFront(selectedModButton.gameObject);
		}

		/// <summary>
		/// Sends the upgrade command and, on success, animates the card and stats. Level and rarity
		/// are read before the command, so the hero event carries the level from before the
		/// upgrade. Touch input is blocked for the whole run and released in every outcome.
		/// </summary>
		private IEnumerator UpgradeCardCo(bool upgradeRarity)
		{
			SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(enable: true, "UpgradeCard");
			bool isCharacterCard = GameAbilityData.SpawnLeader(selectedModButton.GameData.attackType);
			int level = selectedModButton.GameData.level;
			Rarity rarity = selectedModButton.GameData.rarity;
			var result = AccountManager.CommandQueue.Execute(new DalleNia.Server.UpgradeCard((DateTime)PlayerTime.Now, selectedModButton.GameData, selectedModButton.GameData.level, rarity, isCharacterCard, upgradeRarity));
			if (result.ValidationCode == ValidationCodes.SUCCESS)
			{
				SingletonBehaviour<UIManager>.Instance.playerBar.UpdateAllCurrencies();
				UpdateUnitLevel();
				if (upgradeRarity)
				{
					selectedModButton.PrepareUpgradeAnim();
				}
				AbilityStatic abilityStatic = SingletonScriptableObjectWithPath<StaticData>.Instance.allAbilities.abilities.Where((AbilityStatic x) => x.gameData.ID == selectedModButton.GameData.ID).FirstOrDefault();
				// Loads the upgraded data into the hidden preload button and waits for it, so the
				// level or rarity animation can move from the current card to the new values.
				IPromise modPromise = InitMod(abilityStatic, preloadButton, selectedModButton.GameData.ID, selectedMod);
				yield return new WaitForPromise(modPromise);
				if (upgradeRarity)
				{
					SingletonBehaviour<SFXManager>.Instance.PlayOneShot(cardUpgradeSound);
					selectedModButton.PlayUpgradeAnim(preloadButton);
					yield return new WaitForSeconds(0.85f);
				}
				else
				{
					SingletonBehaviour<SFXManager>.Instance.PlayOneShot(cardLevelSound);
					selectedModButton.PlayLevelAnim(preloadButton);
					GameObject particleObj = UnityEngine.Object.Instantiate(cardLevelParticle, selectedModButton.transform, worldPositionStays: false);
					particleObj.AddComponent<ParticleDestroyer>();
					UIParticleSorter sorter = particleObj.AddComponent<UIParticleSorter>();
					sorter.offset = 1;
				}
				List<Coroutine> coroutines = new List<Coroutine>();
				foreach (UIModStat stat in currentStats)
				{
					if (stat.GetUpgradeValue(upgradeRarity) == 0f && !stat.statInfo.showMoreInfo)
					{
						continue;
					}
					SingletonBehaviour<SFXManager>.Instance.PlayOneShot(statLevelSound);
					GameObject fx = UnityEngine.Object.Instantiate(statLevelParticle, stat.gameObject.transform, worldPositionStays: false);
					RectTransform rectTransform = fx.transform as RectTransform;
					// Each stat effect is placed 185 units left of its row, then moved to the
					// popup root keeping its world position, so it stays put while the row
					// updates.
					rectTransform.anchoredPosition = new Vector2(-185f, 0f);
					rectTransform.SetParent(base.transform, worldPositionStays: true);
					fx.AddComponent<ParticleDestroyer>();
					UIParticleSorter sorter2 = fx.AddComponent<UIParticleSorter>();
					sorter2.offset = 1;
					// Stat animations start 0.2 s apart and are not awaited; the fixed 0.75 s wait
					// follows, for example 3 × 0.2 + 0.75 = 1.35 s with three changing stats.
					coroutines.Add(StartCoroutine(stat.Upgrade(upgradeRarity)));
					yield return new WaitForSeconds(0.2f);
				}
				yield return new WaitForSeconds(0.75f);
				if (isCharacterCard)
				{
					SingletonBehaviour<EventManager>.Instance.Send(new HeroModUpgradedEvent(selectedModButton, level, (AbilityId)abilityStatic.gameData.ID));
				}
				// Re-initialises the visible card with upgrade set, which reloads the panel and
				// plays unlock effects for bonuses the upgrade opened.
				InitMod(abilityStatic, selectedModButton, selectedModButton.GameData.ID, selectedMod, upgrade: true);
				CancelUpgrade();
			}
			else if (result.ValidationCode == ValidationCodes.INSUFFICIENT_CURRENCY)
			{
				PopupManager.ShowInsufficientCurrencyPopup(Currency.Gold, null, Close);
			}
			else
			{
				PopupManager.ShowErrorPopup(result.ValidationCode);
			}
			SingletonBehaviour<TouchBlocker>.Instance.TouchScreen(enable: false, "UpgradeCard");
			yield return null;
		}

		/// <summary>
		/// Leaves upgrade mode: unregisters the back-button handler, clears both preview flags,
		/// hides the upgraded values, removes every added canvas component and restores the button
		/// labels.
		/// </summary>
		public void CancelUpgrade()
		{
			UIManager.BackButtonHelper.Unregister(CancelUpgrade);
			showLevelUpgradeStats = false;
			showRarityUpgradeStats = false;
			foreach (UIModStat currentStat in currentStats)
			{
				currentStat.ShowUpgradeStats(show: false);
			}
			ResetAllPriorityObjs();
			rarityUpgradeArrow.SetActive(value: false);
			cancelOvelayButton.SetActive(value: false);
			rarityButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_RARITY");
			upgradeButtonLabel.text = MTFLocalizationManagerStringExtensions.Localize_Get("BUTTON_UPGRADE");
		}

		public override void Close()
		{
			base.Close();
			// Particle effects are moved to this popup's parent and left to stop emitting over 0.6
			// s, so they play out while the popup slides away.
			ParticleSystem[] componentsInChildren = GetComponentsInChildren<ParticleSystem>();
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].gameObject.transform.SetParent(base.transform.parent, worldPositionStays: true);
				componentsInChildren[i].gameObject.AddComponent<ParticleDestroyer>().StopEmission(0.6f);
			}
			Animator component = GetComponent<Animator>();
			if (component != null)
			{
				component.SetTrigger("SlideOut");
			}
			if (onClose != null)
			{
				onClose();
			}
			SingletonBehaviour<UIManager>.Instance.playerBar.UpdateAchievementNotifications();
			SingletonBehaviour<EventManager>.Instance.Send(new UpgradeAvailableEvent());
		}

		private void ShowStatUnitInfoPopup(UIModStat modStat)
		{
			LeaderAbilityInfoPopup leaderAbilityInfoPopup = CreateInfoPopup(modStat.infoButton.transform.position);
			leaderAbilityInfoPopup.Init(modStat.SpawnedUnitData, SingletonBehaviour<UICamera>.Instance.Camera.WorldToScreenPoint(modStat.infoButton.transform.position));
			leaderAbilityInfoPopup.Open();
		}

		/// <summary>
		/// Lifts obj above the overlay by giving it its own Canvas with a UICanvasSorter at offset
		/// 1. A GraphicRaycaster is added only when it must still take clicks. Each added component
		/// is recorded; a Canvas the object already had is neither recorded nor removed later.
		/// </summary>
		private void BringObjToFront(GameObject obj, bool interactable = false)
		{
			if (!priorityObjects.ContainsKey(obj))
			{
				priorityObjects.Add(obj, new List<UnityEngine.Object>());
			}
			if (obj.GetComponent<Canvas>() == null)
			{
				priorityObjects[obj].Add(obj.gameObject.AddComponent<Canvas>());
			}
			if (interactable)
			{
				priorityObjects[obj].Add(obj.gameObject.AddComponent<GraphicRaycaster>());
			}
			UICanvasSorter uICanvasSorter = obj.gameObject.AddComponent<UICanvasSorter>();
			uICanvasSorter.offset = 1;
			uICanvasSorter.Resort();
			priorityObjects[obj].Add(uICanvasSorter);
		}

		private void ResetPriorityObj(GameObject obj)
		{
			if (priorityObjects.ContainsKey(obj))
			{
				// Destroys the added components in reverse of the order they were added, so a
				// raycaster or sorter goes before the Canvas it was added with.
				for (int num = priorityObjects[obj].Count - 1; num >= 0; num--)
				{
					UnityEngine.Object.Destroy(priorityObjects[obj][num]);
				}
				priorityObjects.Remove(obj);
			}
		}

		private void ResetAllPriorityObjs()
		{
			// Copies the keys first because ResetPriorityObj removes entries, which would break a
			// loop over the live dictionary.
			List<GameObject> list = priorityObjects.Keys.ToList();
			foreach (GameObject item in list)
			{
				ResetPriorityObj(item);
			}
		}

		/// <summary>
		/// Closes and destroys the open info popup and clears the reference.
		/// </summary>
		public void HideStatInfoPopup()
		{
			currentPopup.Close();
			UnityEngine.Object.Destroy(currentPopup.gameObject);
			currentPopup = null;
		}
	}
}
