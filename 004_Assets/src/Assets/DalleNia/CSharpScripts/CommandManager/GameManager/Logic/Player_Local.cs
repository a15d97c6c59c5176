/*
 * Runs one player's side of a local match. It loads ability cards into the PlayerUI deck, previews
 * the selected card with a reticle while the mouse is held, plays the card on release, and
 * refreshes energy and the mission HUD from each game state. SetTeam supplies the team index that
 * the other methods read. Either LoadAbilities overload sets IsReady, and Update ignores input
 * until then. Every play goes out through OnUseAbility, and for the player team UseAbility also
 * tallies the deployment in AccountManager.
 */
using System;
using System.Collections.Generic;
using FixMath.NET;
using DalleNia.CommandManager.State;
using DalleNia.Events;
using DalleNia.State;
using UnityCommon.Singleton;
using UnityEngine;
using DalleNia.Shared;
using GameConstants = DalleNia.Shared.GameConstants;

namespace DalleNia
{
	public class Player_Local : MonoBehaviour, IPlayer
	{
		public delegate void Player_LocalUseAbilityCallback(int team, GameAbilityData ability, Vector3 worldPos);

		[NonSerialized]
		public Player_LocalUseAbilityCallback OnUseAbility = delegate (int abilityTeam, GameAbilityData ability, Vector3 worldPos) { };

		[SerializeField]
		protected PlayerUI playerUI;
		
		/// <summary>
		/// Wave index seen on the previous UpdateMissionHud call; a larger value in a new game
		/// state means a wave has advanced.
		/// </summary>
		int curWave;
		/// <summary>
		/// True while the mission HUD is animating progress toward a newly reached checkpoint wave.
		/// </summary>
		private bool transitionToNextCheckpoint;
		
		public float applyAIActionWaitTime = 0.25f;
		public bool dragAICardsEnabled = false;
		public bool CardsEnabled { get; set; } = true;
		protected float energy;
		/// <summary>
		/// Hit point of the selected card during the last drag frame; Vector3.zero means no valid
		/// drop point, and a release then cancels the selection instead of playing.
		/// </summary>
		protected Vector3 lastValidPosition;

		/// <summary>
		/// Starts at -1 so the first game state with non-negative energy always sends an
		/// EnergyAtEvent.
		/// </summary>
		int lastEnergy = -1;

		public TargetReticle targetReticle;

		public float Energy
		{
			get { return energy; }
			set { energy = value; }
		}
		public int team { get; private set; }

		public Card CurrentCard { get; set; }
		public bool IsReady { get; private set; }

		void Awake()
		{
			playerUI.player = this;
			// Per-ability deployment counts for the player team start empty here; UseAbility also
			// creates the dictionary if it is null.
			if (team == GameConstants.PLAYER_TEAM) AccountManager.Current.deployAbilities = new Dictionary<int, int>();
		}

		private void OnDestroy()
		{
			GameManager_Local.Instance.RemovePlayerController(this);
		}

		/// <summary>
		/// Card ids of zero or less are skipped. In arena mode a card takes the level of the same
		/// card in the opponent's teams; the break only leaves the inner loop, so the last matching
		/// team sets the level. clearDeck empties the available abilities before adding.
		/// </summary>
		public void LoadAbilities(AbilityId[] cards, bool clearDeck, bool arenaMode, List<AbilityId> forcedCards = null)
		{
			if (clearDeck) playerUI.m_AvailableAbilities.Clear();

			foreach (var card in cards)
			{
				if ((int) card <= 0) continue;

				var level = 1;

				// arena cards have the opponent's level
				if (arenaMode)
				{
					var arenaMissionOpponent = AccountManager.Current.GetArenaMissionOpponent();
					foreach (var team in arenaMissionOpponent.team)
					{
						foreach (var cardData in team.Cards)
						{
							if (cardData.Id == card)
							{
								level = cardData.Level;
								break;
							}
						}
					}
				}
				
				var gameData = GameAbilityData.Get((int)card, level, Rarity.BASIC);
				playerUI.m_AvailableAbilities.AddIfNotPresent((int)card, gameData);
			}
			
			playerUI.InitializeDeck(clearDeck, forcedCards);

			if (GameManager_Local.Instance.EnableLeaderBonus())
			{
				playerUI.leaderBonusHud.Init(GameManager_Local.Instance.GetCurrentGameState().players[team].captainAbilityId, GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData);
			}
			
			// Opens Update to mouse input now that the deck is built.
			IsReady = true;
		}

		/// <summary>
		/// Builds cards from each character's equipment rather than from a card list. The deck is
		/// never cleared, and an empty array returns before IsReady is set.
		/// </summary>
		public void LoadAbilities(CharacterLoadout[] characters, List<AbilityId> forcedCards = null)
		{
			if (characters.Length == 0) return;

			foreach (CharacterLoadout cl in characters)
			{
				if (cl != null && cl.characterUnitID != UnitName.NONE)
				{
					// Characters without equipment ids get them filled in before the loop reads
					// them.
					if (cl.equipmentIDs == null || cl.equipmentIDs.Length == 0) cl.filloutAbilities();

					foreach (AbilityId equipment in cl.equipmentIDs)
					{
						int equipmentId = (int) equipment;

						// Player level ability should default to level 1
						int level = 1;
						Rarity rarity = Rarity.BASIC;

						// if we find a matching snapon for the one on the card, use the snapon's levels
						SnapOn snapon = AccountManager.Current.GetSnapOn(equipmentId);
						if (snapon != null)
						{
							level = snapon.level;
							rarity = snapon.rarity;
						}

						var data = GameAbilityData.Get(equipmentId, level, rarity);
						// Only abilities that cost energy become playable cards.
						if (data.energy > 0)
						{
							playerUI.m_AvailableAbilities.AddIfNotPresent(equipmentId, data);
						}
					}
				}
			}
			
			playerUI.InitializeDeck(false, forcedCards);

			if (GameManager_Local.Instance.EnableLeaderBonus())
			{
				playerUI.leaderBonusHud.Init(GameManager_Local.Instance.GetCurrentGameState().players[team].captainAbilityId, GameManager_Local.Instance.GetCurrentGameState().players[team].leaderBonusData);
			}
			
			IsReady = true;
		}

		public virtual void RoundStarted()
		{
			// Distance progress is shown only in timer-less missions whose total distance is above
			// zero.
			bool showProgress = !GameManager_Local.Instance.GetCurrentGameState().EnableTimer() && GameManager_Local.Instance.TotalMissionDistance > Fix64.Zero;
			playerUI.missionHud.Init(showProgress, GameManager_Local.Instance.NumCheckPoints);
		}
		public void AttachAbilityFX() { }

		public void AttachUnitFX() { }

		public virtual void RoundEnded() { }
		
		public virtual void OnUpdatedGamestate(GameState gamestate, float currentEnergy)
		{
			// Energy checks in Update use the game state value, while the UI shows the
			// currentEnergy argument.
			Energy = gamestate.players[team].energy;
			// Only team 0 drives the mission HUD.
			if (team == 0)
			{
				UpdateMissionHud(gamestate);
			}

			playerUI.UpdateEnergy(currentEnergy);
			
			// Fires only when the whole-number part changes: 3.2 to 3.9 sends nothing, while 3.9
			// to 4.1 sends EnergyAtEvent(4).
			if (lastEnergy != (int)currentEnergy)
			{
				lastEnergy = (int)currentEnergy;
				SingletonBehaviour<EventManager>.Instance.Send(new EnergyAtEvent(lastEnergy));
			}
		}
		
		public void UseAbility(Vector3 targetPos, Card card)
		{
			if (team == GameConstants.PLAYER_TEAM)
			{
				// Leader spawns count as heroes, spells as strikes, and everything else as
				// sidekicks.
				if (GameAbilityData.SpawnLeader(card.GameData.attackType)) AccountManager.Current.deployHeroes++;
				else if (GameAbilityData.CastSpell(card.GameData.attackType)) AccountManager.Current.deployStrikes++;
				else AccountManager.Current.deploySidekicks++;

				if (AccountManager.Current.deployAbilities == null)
					AccountManager.Current.deployAbilities = new Dictionary<int, int>();

				if (AccountManager.Current.deployAbilities.ContainsKey(card.GameData.ID)) AccountManager.Current.deployAbilities[card.GameData.ID] += 1;
				else AccountManager.Current.deployAbilities.Add(card.GameData.ID, 1);
			}
			OnUseAbility(team, card.GameData, targetPos);
		}
		
		public virtual void UpdateAvailableAbilities(int unitId)
		{
			playerUI.CleanupCards(unitId);
		}

		public void SetTeam(int team)
		{
			OnSetTeam(team);
		}

		private void OnSetTeam(int team)
		{
			this.team = team;
		}

		/// <summary>
		/// On mouse release with a selected card, the card is played if it is still selected, has a
		/// drop point and is affordable. Otherwise the selection is cancelled. Either way the
		/// aiming visuals are cleared. While the button is not released and cards are enabled, each
		/// frame previews the selected card at its current hit point.
		/// </summary>
		void Update()
		{
			if (!IsReady) return;

			if (Input.GetMouseButtonUp(0) && playerUI.SelectedCard)
			{
				if (playerUI.SelectedCard && playerUI.SelectedCard.Selected && lastValidPosition != Vector3.zero)
				{
					CurrentCard = playerUI.SelectedCard;
					int energyRequired = CurrentCard.Energy;
					// play card
					if (CurrentCard != null && Energy >= energyRequired)
					{
						UseAbility(lastValidPosition, CurrentCard);
						playerUI.PlayCard();
					}
					CurrentCard = null;
				}
				else
				{
					playerUI.m_Panel.CancelSelection();
				}

				// Hide Reticle and cursor drop target
				targetReticle.Hide();
				// team ^ 1 flips between teams 0 and 1, so this clears the opponent's defender
				// reticles.
				GameManager_Local.Instance.HideDefenderReticles(team ^ 1);
				GameManager_Local.Instance.ShowDropZone(false);
                playerUI.m_Panel.updateLockedCards();
			}
			else if(CardsEnabled)
			{
				CurrentCard = playerUI.SelectedCard;
				if (CurrentCard != null && CurrentCard.ValidPositionSet)
				{
					// Slows the game to 15% speed while the player aims a card.
					Time.timeScale = 0.15f;
					
					// placing a building
					if (GameAbilityData.SpawnBuilding(CurrentCard.GameData.attackType))
					{
						// Update Reticle
						targetReticle.SetPosition(CurrentCard.LastHitPoint);
						targetReticle.ShowGhostUnits((UnitName)CurrentCard.GameData.spawnUnitId, CurrentCard.GameData.spawnsPerSalvo, CurrentCard.GameData.spawnShape);
					}
					// placing a unit
					else if (GameAbilityData.SpawnUnits(CurrentCard.GameData.attackType) || GameAbilityData.SpawnLeader(CurrentCard.GameData.attackType))
					{
                        // Update Reticle
                        targetReticle.SetPosition(CurrentCard.LastHitPoint);
						targetReticle.ShowGhostUnits((UnitName)CurrentCard.GameData.spawnUnitId, CurrentCard.GameData.spawnsPerSalvo, CurrentCard.GameData.spawnShape);
                    }
					// placing a powerup
					else if (GameAbilityData.CastSpell(CurrentCard.GameData.attackType))
					{						
						// Update Reticle
						float scaleMod = (float)CurrentCard.GameData.aoeRadius*GameConstants.RETICLE_OFFSET;
						targetReticle.SetPosition(CurrentCard.LastHitPoint);
						targetReticle.transform.localScale = new Vector3(scaleMod, .65f, scaleMod);
						targetReticle.ShowAttackRadius();
					}

					lastValidPosition = CurrentCard.LastHitPoint;

                    // Highlight valid target
                    if (GameAbilityData.CastSpell(CurrentCard.GameData.attackType))
                    {
						// Friendly spells highlight units on the player team; all other spells
						// highlight units on the enemy team.
						int targetTeam = GameAbilityData.FriendlyAbility(CurrentCard.GameData.attackType) ? GameConstants.PLAYER_TEAM : GameConstants.ENEMY_TEAM;
						GameManager_Local.Instance.ShowTargetUnit(targetTeam, CurrentCard.LastHitPoint, CurrentCard.GameData);
					}

                    // Update cursor drop target
                    GameManager_Local.Instance.ShowDropZone(true);
                    playerUI.m_Panel.lockUnselected();
                }
				else if (targetReticle.gameObject.activeSelf)
				{
					// Hide Reticle
					targetReticle.Hide();
				}
			}
		}
		
		private void UpdateMissionHud(GameState gs)
		{
			if (playerUI.missionHud.ShowTimer)
			{
				// Remaining time is match time, plus overtime in sudden death, minus elapsed ticks
				// times the tick length. For example, 180 s with 1200 ticks of 0.1 s leaves 60,
				// shown as "1:00". Negative parts are clamped, so -5 shows "0:00".
				int currentTime = gs.matchTime + (gs.suddenDeath ? GameConstants.MATCH_OVERTIME : 0) - (int) ((Fix64) gs.time * GameConstants.LOGIC_TICK_DELAY_SECONDS);
				int min = (int) (currentTime / 60f);
				int sec = (int) (currentTime - min * 60);
				playerUI.timerLabel.text = String.Format("{0}:{1:D2}", Mathf.Max(0, min), Mathf.Max(0, sec));
			}

			if (playerUI.missionHud.ShowCheckPoints)
			{
				if (gs.currentCharacterWave > curWave)
				{
					// Starts the checkpoint animation only when the newly reached wave is marked
					// as a checkpoint in the opponent's wave list.
					transitionToNextCheckpoint = gs.currentCharacterWave > curWave && GameManager_Local.Instance.currentLoadout.opponent.waves[gs.currentCharacterWave].checkPoint;
				}
                
				var unit = gs.players[GameConstants.PLAYER_TEAM].EssentialUnit;
				var enterBattleTime = unit.stateTimeRemaining;
				var enterBattleTotal = unit.stateTimeTotal;

				// if the new wave is a checkpoint and it's done transitioning to the checkpoint area
				if (transitionToNextCheckpoint && unit.state == GameUnit.State.ENTER_BATTLE)
				{
					playerUI.missionHud.CheckPointComplete();
					float ratio = Mathf.Clamp01((float)((enterBattleTotal - enterBattleTime) / enterBattleTotal));
					if (ratio != 1f)
					{
						transitionToNextCheckpoint = true;
						playerUI.missionHud.ProceedToNextCheckPoint(ratio);
					}
				}
				// still transitioning to next checkpoint
				else if (transitionToNextCheckpoint)
				{
					transitionToNextCheckpoint = false;
					playerUI.missionHud.ProceedToNextCheckPoint(1);
				}
			}
			
			// Updated on every call, so a wave advance is detected only once.
			curWave = gs.currentCharacterWave;
		}

		public void TransitioningBetweenWaves(bool transitioning)
		{
			// Locks or unlocks the deck while the game moves between waves.
			playerUI.DisableDeck(transitioning);
		}
	}
}
