/*
 * Presents one battle unit on screen and keeps it in step with the simulation. Init copies
 * identity, abilities, health and segment data from a GameUnit, attaches a pooled HUD and an
 * optional reticle, and picks audio mixer group names by unit type. The simulation then pushes
 * changes in through UpdatePosition, UpdateRotation, SetState, ApplyAbilty, AddStatusEffect and
 * the Health setter, and SetState in turn drives animator parameters, sounds and ground or source
 * FX. Each Update ticks the status effect list, derives one tint colour that is written to the
 * mesh renderers through a shared MaterialPropertyBlock, rescales attack and summon clip speed to
 * the ability's timing, and runs the holographic intro and the death fade. FixedUpdate hands fired
 * projectiles to the game manager, while armour absorbs whole hits before health changes and
 * health segments are counted as health crosses fixed thresholds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Engine;
using FixMath.NET;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DalleNia.Shared;
using DalleNia.State;
using DalleNia.Events;
using Sirenix.OdinInspector;
using DLC;
using Stores.Schedules;

namespace DalleNia
{
	public class UnitAvatar : MonoBehaviour
	{
		/// <summary>
		/// Set from unit.id in Init; the HUD pool and GameManager_Local.GetUnitWithID are both
		/// looked up with this key.
		/// </summary>
		public int Id { get; protected set; }

		public int Team { get; protected set; }

		[NonSerialized, ShowInInspector]
		public GameUnit unit;

		/// <summary>
		/// Both this field and the Team property are copied from unit.team in Init; the rest of
		/// this class reads the field, comparing it with PLAYER_TEAM and ENEMY_TEAM and using it to
		/// index the game state's players.
		/// </summary>
		[HideInInspector]
		public int team;

		[BoxGroup("Prefabs")]
		public GameObject hudPrefab;

		[BoxGroup("Prefabs")]
		public GameObject reticlePrefab;

		/// <summary>
		/// Only UpdateLayerMask reads this, to move the model's hierarchy onto a named layer.
		/// </summary>
		[SerializeField]
		private GameObject model;
		/// <summary>
		/// One property block is reused for every renderer in FXrenderers, and ChangeColor writes
		/// the _DamageColor shader property into it before applying it.
		/// </summary>
		MaterialPropertyBlock FXColor;
		int FXColorID;
		/// <summary>
		/// Filled once in Awake with the mesh and skinned mesh renderers under this object;
		/// setupMaterials pairs materials with renderers in this same order, and renderers added
		/// later are never tinted.
		/// </summary>
		List<Renderer> FXrenderers;

		/// <summary>
		/// Keyed by effect and then by element; AddStatusEffect creates at most one FX object per
		/// pair and later calls for the same pair only reactivate and replay it.
		/// </summary>
		public StatusEffectsDict statusEffectVisuals = new StatusEffectsDict();

		[HideInInspector]
		public List<UnitFXObj> unitFXList = new List<UnitFXObj>();

		[NonSerialized, ShowInInspector]
		public GameUnitData m_UnitData;

		[NonSerialized, ShowInInspector]
		public ViewUnitData m_ViewData;

		public Transform unitHudPosition;
		[NonSerialized, ShowInInspector]
		public UnitHud m_UnitHud;
		[NonSerialized]
		public UnitReticle m_UnitReticle;

		/// <summary>
		/// Set once in Init from unit.Health; it is the upper bound of the Health clamp and the
		/// denominator of the HUD fill ratio.
		/// </summary>
		[NonSerialized, ShowInInspector]
		public Fix64 totalHealth;
		/// <summary>
		/// Holds health as of the previous assignment, so the setter can measure how much damage a
		/// new value applied.
		/// </summary>
		[NonSerialized, ShowInInspector]
		public Fix64 currentHealth;
		/// <summary>
		/// A healthPerSegment of zero turns segment counting off; nextHealthSegment is the
		/// threshold below which the next segment counts as lost.
		/// </summary>
		Fix64 healthPerSegment = 0;
		Fix64 nextHealthSegment = 0;

		/// <summary>
		/// Cleared at the start of every Health assignment and set only by the assignment that
		/// crossed a segment threshold, so it reflects the latest hit alone.
		/// </summary>
		public bool LostSegmentHealth { get; set; }
		[NonSerialized]
		public Fix64 health = 100;
		public Fix64 Health
		{
			get
			{
				return health;
			}
			set
			{
			    LostSegmentHealth = false;
				if (ArmourEffect != null && ArmourEffect.modifier > 0)
				{
					ArmourEffect.modifier -= 1;
					if (m_UnitHud != null)
					{
						m_UnitHud.SetArmour(-1);
					}

					recentlyDamaged = true;
					// The armour entry is removed from effects as soon as its last point is spent,
					// so the next assignment reaches the health path.
					if (ArmourEffect.modifier <= 0)
					{
						effects.Remove(ArmourEffect);
						ArmourEffect = null;
					}
					return;
				}
				// Example: with totalHealth 100, assigning -20 stores 0 and assigning 130 stores
				// 100.
				health = Fix64.Clamp(value, 0, totalHealth);
				if (healthPerSegment > 0)
				{
					// Example: totalHealth 100 and healthPerSegment 25 leave nextHealthSegment at
					// 75 after Init; assigning 70 moves it to 50 and makes SegmentsLost 1, and a
					// drop from 70 straight to 20 still counts a single segment, moving the
					// threshold only to 25.
					if (health < nextHealthSegment || health == 0)
					{
						nextHealthSegment -= healthPerSegment;
					    LostSegmentHealth = true;
						SegmentsLost++;
					}
				}
				// The cast truncates toward zero, so a drop from 100 to 99.5 gives 0 here and
				// neither flags recentlyDamaged nor shows the health bar; the first set in Init
				// gives a negative value because currentHealth starts at 0.
				var damageApplied = (int)(currentHealth - health);
				var damageTotal = (int)(currentHealth - value);

				currentHealth = health;
				if (damageApplied > 0)
				{
					recentlyDamaged = true;
				}

				if (m_UnitHud != null)
				{
					// A zero totalHealth would divide by zero below, so the HUD is simply shown
					// full.
					if (totalHealth == 0)
					{
						m_UnitHud.Health = 1;
					}
					else
					{
						float newHealth = (float)(currentHealth / totalHealth);
						m_UnitHud.Health = newHealth;
					}

					if (damageApplied > 0)
					{
						// The health bar is raised on damage only while the unit is using its base
						// ability.
						m_UnitHud.activateHealthBar(currentAbility.ID == baseAbility.ID);
					}
				}
			}
		}
		[NonSerialized]
		public Fix64 currentMovementSpeed;

		/// <summary>
		/// Counts thresholds crossed by the Health setter; nothing in this class lowers it.
		/// </summary>
		public int SegmentsLost { get; internal set; }

		/// <summary>
		/// A negative value means the death fade has not started; PlayFadeOnDeathFX stores the base
		/// layer's cycle position here, and Update fades only while it is above zero.
		/// </summary>
		Fix64 fadeOnDeathStartTime = -1;

		Vector3 baseSize = Vector3.one;

		[HideInInspector]
		private float sizeModifier = 1.0f;

		public int VictoryStateAnim { get; private set; }

		/// <summary>
		/// The unit's scale is recomputed from baseSize each time, so values do not compound on the
		/// unit, while the HUD's scale is divided by every assigned value in turn, so assigning 2
		/// twice leaves the HUD at a quarter of its scale.
		/// </summary>
		public float SizeModifier
		{
			get
			{
				return sizeModifier;
			}
			set
			{
				sizeModifier = value;
				transform.localScale = baseSize * sizeModifier;
				if (m_UnitHud != null)
				{
					m_UnitHud.transform.localScale /= sizeModifier;
				}
			}
		}

		/// <summary>
		/// Only SetState changes this, and it writes it last so each case can still see the
		/// previous state.
		/// </summary>
		protected GameUnit.State state = GameUnit.State.SPAWN_INTRO_DELAY;

		protected Level level;

		[NonSerialized]
		public Vector3 targetPosition;
		[NonSerialized]
		public List<GameUnitProjectile> currentProjectiles = new List<GameUnitProjectile>();
		/// <summary>
		/// Entry 0 is the origin used for upward aiming in SetState, and AddStatusEffect creates no
		/// visuals and records no effect when this array is null or empty.
		/// </summary>
		public Transform[] projectileSpawnPts;
		public Transform projectileTargetPosition;
		[NonSerialized]
		public List<GameUnit.AttackData> attacks = new List<GameUnit.AttackData>();

		public Animator anim { get; set; }

		/// <summary>
		/// Compared with the base layer state in Update; reaching it schedules RemoveUnit with the
		/// clip's length.
		/// </summary>
		private int deathState = Animator.StringToHash("Base Layer.Death");

		/// <summary>
		/// These fifteen hashes mark the attack states whose playback speed Update stretches to the
		/// ability's AttackRate.
		/// </summary>
		int defaultStateAnimSpecial = Animator.StringToHash("Attacking Mask.Attack.Default.default_special");
		int defaultStateAnim1 = Animator.StringToHash("Attacking Mask.Attack.Default.default1");
		int defaultStateAnim2 = Animator.StringToHash("Attacking Mask.Attack.Default.default2");
		int defaultStateAnim3 = Animator.StringToHash("Attacking Mask.Attack.Default.default3");
		int defaultStateAnim4 = Animator.StringToHash("Attacking Mask.Attack.Default.default4");

		int chargeAttackStateAnimSpecial = Animator.StringToHash("Attacking Mask.Attack.Charge Attack.special1");
		int chargeAttackStateAnim1 = Animator.StringToHash("Attacking Mask.Attack.Charge Attack.anim1_1");
		int chargeAttackStateAnim2 = Animator.StringToHash("Attacking Mask.Attack.Charge Attack.anim1_2");
		int chargeAttackStateAnim3 = Animator.StringToHash("Attacking Mask.Attack.Charge Attack.anim1_3");
		int chargeAttackStateAnim4 = Animator.StringToHash("Attacking Mask.Attack.Charge Attack.anim1_4");

		int attack2StateAnimSpecial = Animator.StringToHash("Attacking Mask.Attack.Attack2.special2");
		int attack2StateAnim1 = Animator.StringToHash("Attacking Mask.Attack.Attack2.anim2_1");
		int attack2StateAnim2 = Animator.StringToHash("Attacking Mask.Attack.Attack2.anim2_2");
		int attack2StateAnim3 = Animator.StringToHash("Attacking Mask.Attack.Attack2.anim2_3");
		int attack2StateAnim4 = Animator.StringToHash("Attacking Mask.Attack.Attack2.anim2_4");

		/// <summary>
		/// The summon state, whose speed Update stretches to the ability's AttackTime instead.
		/// </summary>
		int summon1 = Animator.StringToHash("Arms/Head Mask.Summon.charge_summon");

		protected float moveSpeed = 0.75f;

		/// <summary>
		/// Names passed to FindMatchingGroups, whose first match receives the sound; Init switches
		/// most of them to leader names, and PullForward on a projectile avatar sends all of them
		/// to the player charge group.
		/// </summary>
		protected string basicAttackMixer = "Minion Basic Attack";
		protected string chargeAttackMixer = "Minion Charge Attack";
		protected string playerchargeAttackMixer = "Player Charge Attack";
		protected string deathMixer = "Minion Death";
		protected string movementMixer = "Minion Movement";
		protected string introMixer = "Minion Intro";
		protected string victoryMixer = "Minion Victory";

		[NonSerialized]
		public GameAbilityData baseAbility;
		[NonSerialized]
		public GameAbilityData currentAbility;

		[NonSerialized]
		public GameUnit currentTarget;

		[NonSerialized]
		public List<GameAbilityData.StatusEffectData> effects = new List<GameAbilityData.StatusEffectData>();

		/// <summary>
		/// Recomputed by UpdateStatusEffects each frame: slowMod becomes the smallest SLOW modifier
		/// and speedMod the largest SPEED modifier, and both stay 1 when no such effect is active.
		/// </summary>
		public Fix64 slowMod = 1;
		public Fix64 speedMod = 1;

		int numRages;
		int numWeakens;
		int numSpeeds;

		/// <summary>
		/// When set, Update lengthens attack clips by the current slow amount.
		/// </summary>
		public bool chilled;

		protected AbilityStatic m_CurrAugment;
		[NonSerialized]
		public AbilityStatic m_DefaultAugment;
		protected float augmentHealthDropOffPt;
		/// <summary>
		/// The single ARMOR_BUFF entry in effects; its modifier counts the hits still to be
		/// absorbed and is capped at MAX_ARMOUR when stacked.
		/// </summary>
		public GameAbilityData.StatusEffectData ArmourEffect { get; protected set; }

		/// <summary>
		/// Zero alpha marks the untinted state, and ChangeColor compares against it to track
		/// isDefaultColor.
		/// </summary>
		Color defaultColor = new Color(1, 1, 1, 0);

		/// <summary>
		/// UpdateStatusEffectColor returns one of the tints below; while the damage pulse runs,
		/// UpdateStatusEffects overwrites the alpha of whichever tint was chosen.
		/// </summary>
		Color DAMAGE_TAKEN = new Color32(255, 255, 255, 255);
		Color DAMAGE_TAKEN_ENEMY = new Color32(255, 0, 0, 255);

		Color STUN = new Color32(255, 255, 100, 80);
		Color FROZEN = new Color32(0, 160, 255, 150);
		Color SLOW = new Color32(255, 90, 210, 80);

		Color CHILL = new Color32(0, 160, 255, 75);
		Color ROOT = new Color32(90, 0, 90, 150);

		Color SPEED = new Color32(120, 200, 255, 100);
		Color TAUNT = new Color32(255, 140, 0, 100);
		Color ARMOR = new Color32(150, 170, 190, 130);

		Color DAMAGE_BUFF = new Color32(40, 255, 0, 90);
		Color DAMAGE_DEBUFF = new Color32(75, 0, 130, 120);

		protected LineRenderer beam;

		[NonSerialized]
		public AudioSource audioSourceSFX;
		CameraController camController;

		float curTime;

		/// <summary>
		/// Set by the Health setter when damage lands or armour absorbs a hit; UpdateStatusEffects
		/// uses it to restart the pulse window and then clears it.
		/// </summary>
		bool recentlyDamaged;
		/// <summary>
		/// Remaining pulse time and time elapsed inside the pulse; the elapsed value drives the
		/// sine wave that sets the tint alpha.
		/// </summary>
		float damagetakenVisualTimeRemaining;
		float damagetakenVisualTimeOccured;

        /// <summary>
        /// Selects the animation variant and the basic attack sound; SetState advances it after
        /// each attack and resets it to 0 for any other state, as ApplyAbilty does on an ability
        /// change.
        /// </summary>
        public int AttackIndex { get; set; }

        /// <summary>
        /// baseSize is captured here before any scaling, so SizeModifier and PullForward always
        /// scale from the prefab's own size; the audio helper components are added only when an
        /// AudioSource exists and only if absent.
        /// </summary>
        public void Awake()
		{
			baseSize = transform.localScale;
			anim = GetComponent<Animator>();

			VictoryStateAnim = Animator.StringToHash("Base Layer.Victory");

			audioSourceSFX = GetComponent<AudioSource>();

			FXColorID = Shader.PropertyToID("_DamageColor");
			FXColor = new MaterialPropertyBlock();
			FXrenderers = new List<Renderer>();
			// Without includeInactive, renderers on children that are inactive at Awake are left
			// out of the tint list.
			var rs = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in rs)
			{
				if (r is SkinnedMeshRenderer || r is MeshRenderer)
				{
					FXrenderers.Add(r);
				}
			}

			if (audioSourceSFX != null)
			{
				if (gameObject.GetComponent<AudioMixerGroupResolver>() == null)
				{
					gameObject.AddComponent<AudioMixerGroupResolver>();
				}

				if (gameObject.GetComponent<DuplicateAudioFilter>() == null)
				{
					gameObject.AddComponent<DuplicateAudioFilter>();
				}
			}
		}

		/// <summary>
		/// The camera lookup is repeated in Init; projectile avatars skip the scan that fills
		/// unitFXList.
		/// </summary>
		public void Start()
		{
			if (Camera.main)
			{
				camController = Camera.main.GetComponent<CameraController>();
			}
			if (!(this is UnitProjectileAvatar))
			{
				findFXonChar();
			}
		}

		/// <summary>
		/// The material at index i goes to the i-th renderer in FXrenderers; a null entry or a
		/// renderer past the array's end keeps its material, and extra materials are ignored.
		/// </summary>
		public void setupMaterials(Material[] newMaterial)
		{
			if (newMaterial != null)
			{
				int ind = 0;
				foreach (Renderer r in FXrenderers)
				{
					if (ind < newMaterial.Length && newMaterial[ind] != null)
						r.material = newMaterial[ind];
					ind++;
				}
			}
		}

		protected void Update()
		{

			if (m_UnitHud != null)
			{
				// Because activeSelf is part of the condition, this can only hide the special
				// button and reticle during a wave transition, never show them again.
				m_UnitHud.specialAttackBtn.gameObject.SetActive(m_UnitHud.specialAttackBtn.gameObject.activeSelf && !GameManager_Local.Instance.GetCurrentGameState().movingToNextWave);

				if (m_UnitReticle != null)
				{
					m_UnitReticle.gameObject.SetActive(m_UnitReticle.gameObject.activeSelf && !GameManager_Local.Instance.GetCurrentGameState().movingToNextWave);
				}
			}

			// Once the round ends, every unit not already posing or dying is forced to idle with
			// movement off.
			if (anim != null && GameManager_Local.Instance != null && GameManager_Local.Instance.RoundOver() && state != GameUnit.State.VICTORY_POSE && state != GameUnit.State.DEATH)
			{
				SetState(GameUnit.State.IDLE);
				anim.SetBool("moving", false);
			}

			if (m_UnitHud != null)
			{
				// The bar stays up while the unit is damaged, essential or has its special button
				// showing, except during the victory pose.
				if (Health < totalHealth || m_UnitHud.Essential || m_UnitHud.specialAttackBtn.gameObject.activeSelf)
				{
					if (state != GameUnit.State.VICTORY_POSE)
					{
						m_UnitHud.activateHealthBar(currentAbility.ID == baseAbility.ID && !GameManager_Local.Instance.GetCurrentGameState().movingToNextWave);
					}
				}
			}

			// onHoloFX counts as true only while AddHolographicEffect has given it a live object;
			// the intro starts once the unit has left the spawn and enter-battle states.
			if (onHoloFX && state != GameUnit.State.ENTER_BATTLE && state != GameUnit.State.SPAWN_INTRO && state != GameUnit.State.SPAWN_INTRO_DELAY)
			{
				var rends = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
				foreach (var rend in rends)
				{
					if (rend != null)
					{
						// Minions finish the holographic intro in half the configured time.
						float holoIntroTime = (float)DalleNia.Shared.GameConstants.HOLO_INTRO_TIME;
						if (m_UnitData.unitType == GameUnitData.UnitType.MINION)
						{
							holoIntroTime *= 0.5f;
						}

						// On death the holographic material in the last slot becomes the
						// renderer's material with a cutoff of 0.4, and the holo particle object
						// is shown.
						if (state == GameUnit.State.DEATH)
						{
							holoIntroPeriod = 0f;

							for (int i = 0; i < rend.materials.Length - 1; i++)
							{
								rend.materials[i] = null;
							}
							rend.material = rend.materials[rend.materials.Length - 1];

							rend.materials[rend.materials.Length - 1].SetFloat("_Cutoff", 0.4f);
							onHoloFX.SetActive(true);
						}
						else if (holoIntroPeriod < holoIntroTime)
						{
							// This sits inside the loop over skinned renderers, so holoIntroPeriod
							// gains deltaTime once per skinned renderer each frame.
							holoIntroPeriod += Time.deltaTime;
							// The cutoff moves from 0.1 to 0.9 over the intro; with holoIntroTime
							// 2 and holoIntroPeriod 1 it is 0.1 + 0.8 × 0.5 = 0.5.
							rend.materials[rend.materials.Length - 1].SetFloat("_Cutoff", 0.1f + 0.8f * (float)(holoIntroPeriod / holoIntroTime));

							SkinnedMeshRenderer[] rends2 = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
							for (int i = 0; i < rends2.Length; i++)
							{
								// The last slot is skipped because it holds the holographic
								// material; the other materials fade in from alpha 0 to 1.
								for (int j = 0; j < rends2[i].materials.Length - 1; j++)
								{
									Color col = rends2[i].materials[j].color;
									rends2[i].materials[j].color = new Color(col.r, col.g, col.b, (float)(holoIntroPeriod / holoIntroTime));
									// On the frame the period reaches the intro time, each
									// material's blend mode is restored from the values saved in
									// AddHolographicEffect.
									if (holoIntroPeriod >= holoIntroTime)
									{
										StandardShaderUtils.ChangeRenderMode(rends2[i].materials[j], blendModeStorage[i, j]);
									}
								}
							}
						}
					}
				}
			}
			else if (state == GameUnit.State.DEATH && fadeOnDeathStartTime > 0)
			{
				// Death fade example: started at 0.6 of the clip cycle and now at 0.8, elapsed is
				// 0.2 and remaining is 0.4, so alpha becomes 0.5.
				SkinnedMeshRenderer[] rends = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
				for (int i = 0; i < rends.Length; i++)
				{
					for (int j = 0; j < rends[i].materials.Length; j++)
					{
						Color col = rends[i].materials[j].color;

						float currentCycleTime = 0;
						var animationState = anim.GetCurrentAnimatorStateInfo(0);
						currentCycleTime = animationState.normalizedTime % 1;

						// This is the amount of the animation which elapsed since we started the fade out.
						float elapsedFade = currentCycleTime - (float)fadeOnDeathStartTime;

						// This is the amount of fade out animation remaining.
						float remainingFade = 1 - (float)fadeOnDeathStartTime;

						float pct = 1.0f - elapsedFade / remainingFade;
						// Alpha is only ever lowered here; after the cycle wraps, elapsed goes
						// negative, pct exceeds 1 and the colour is left alone.
						if (pct < col.a)
						{
							rends[i].materials[j].color = new Color(col.r, col.g, col.b, pct);
						}
					}
				}
			}

			//if the charge attack is ready AND there is a current target AND AutoPlay is on
			//THEN Press special attack button!
			if (m_UnitHud != null && m_UnitHud.ChargeAttackReady() && currentTarget != null && GameManager_Local.Instance.AutoPlay)
			{
				PressSpecialAttackButton();
			}

			// Runs before the animation speed block because it rebuilds slowMod, which the chill
			// factor below reads.
			UpdateStatusEffects();

			// Example: chilled with slowMod 0.6 gives 1 + 0.4 = 1.4, so attack clips take 40%
			// longer.
			float prevModifier = 1.0f;
			if (chilled)
			{
				if (slowMod < 1)
				{
					prevModifier += prevModifier * (1.0f - (float)slowMod);
				}
			}

			if (anim)
			{
				var animationState = anim.GetCurrentAnimatorStateInfo(0); // layer 0 is the base layer

				if (state == GameUnit.State.ATTACKING)
				{
					if (m_UnitData.humanoid)
					{
						animationState = anim.GetCurrentAnimatorStateInfo(1); // layer 1 is the attacking layer
					}
					else
					{
						animationState = anim.GetCurrentAnimatorStateInfo(2); // layer 2 is the attacking layer for quadripeds and bipeds
					}
				}
				else if (state == GameUnit.State.SUMMON)
				{
					animationState = anim.GetCurrentAnimatorStateInfo(3); // layer 3 is the summon layer
				}

				if (animationState.fullPathHash == attack2StateAnimSpecial || animationState.fullPathHash == attack2StateAnim1 || animationState.fullPathHash == attack2StateAnim2 || animationState.fullPathHash == attack2StateAnim3 || animationState.fullPathHash == attack2StateAnim4 ||
					animationState.fullPathHash == chargeAttackStateAnimSpecial || animationState.fullPathHash == chargeAttackStateAnim1 || animationState.fullPathHash == chargeAttackStateAnim2 || animationState.fullPathHash == chargeAttackStateAnim3 || animationState.fullPathHash == chargeAttackStateAnim4 ||
					animationState.fullPathHash == defaultStateAnimSpecial || animationState.fullPathHash == defaultStateAnim1 || animationState.fullPathHash == defaultStateAnim2 || animationState.fullPathHash == defaultStateAnim3 || animationState.fullPathHash == defaultStateAnim4 )
				{
					// Example: a 1 s clip with AttackRate 0.5 plays at speed 2, and with the 1.4
					// chill factor the target becomes 0.7 s and the speed about 1.43; a zero or
					// negative target leaves the speed unchanged.
					float animLength = (float)(currentAbility.AttackRate * (Fix64)prevModifier);
					if (animationState.length != animLength && animLength > 0)
					{
						anim.speed = animationState.length / animLength;
					}
				}
				else if (animationState.fullPathHash == summon1)
				{
					float animLength = (float)currentAbility.AttackTime;

					if (animationState.length != animLength && animLength > 0)
					{
						anim.speed = animationState.length / animLength;
					}
				}
				else if (animationState.fullPathHash == deathState)
				{
					// The removed flag makes the death state schedule destruction only once, with
					// the clip's length as the delay.
					if (!removed)
					{
						RemoveUnit(animationState.length);
					}
				}
				else
				{
					// Any other state on the chosen layer plays at normal speed, undoing an
					// earlier stretch.
					anim.speed = 1;
				}
			}
		}

		private bool pulledForward = false;

		/// <summary>
		/// Runs after Awake has found the animator; it needs a pooled HUD for this Id when
		/// unitHudPosition is set and, for the player's essential unit, a main camera carrying a
		/// CameraController.
		/// </summary>
		public virtual void Init(GameUnit unit)
		{
			if (Camera.main)
			{
				camController = Camera.main.GetComponent<CameraController>();
			}

			this.unit = unit;
			Id = unit.id;

			m_UnitData = unit.unitData;
			// View data such as sounds and the special attack icon comes from static data keyed by
			// the unit data ID.
			m_ViewData = StaticData.Instance.unit(m_UnitData.ID).viewData;

			Team = unit.team;
			
			baseAbility = unit.baseAbility.data;
			currentAbility = unit.CurrentAbility;
			if (currentAbility != null)
			{
				currentMovementSpeed = currentAbility.MovementSpeed;
			}

			// The team number is appended to the unit's name, so the same unit type on team 0 and
			// team 1 gets different names.
			name = m_UnitData.name + unit.team;
			team = unit.team;

			beam = GetComponent<LineRenderer>();
			if (beam)
			{
				beam.enabled = false;
			}

			// The maximum is taken from unit.Health at Init time, so the first assignment fills
			// the bar completely.
			totalHealth = unit.Health;
			Health = totalHealth;

			// Assigned after the first Health set, so on a first Init that set runs with
			// healthPerSegment still 0 and counts no segment; the first threshold sits one segment
			// below full.
			healthPerSegment = unit.healthPerSegment;
			nextHealthSegment = totalHealth - healthPerSegment;

			// Leaders swap every mixer name except the player charge name; buildings swap only the
			// charge mixer, and enemy buildings turn 180 degrees to face the other side.
			if (m_UnitData.unitType.Equals(GameUnitData.UnitType.LEADER))
			{
				basicAttackMixer = "Leader Basic Attack";
				chargeAttackMixer = "Leader Charge Attack";
				deathMixer = "Leader Death";
				movementMixer = "Leader Movement";
				introMixer = "Leader Intro";
				victoryMixer = "Leader Victory";
			}
			else if (m_UnitData.unitType.Equals(GameUnitData.UnitType.BUILDING))
			{
				chargeAttackMixer = "Leader Charge Attack";

				if (unit.team == Shared.GameConstants.ENEMY_TEAM)
				{
					if (RotatingObject())
					{
						RotatingObject().transform.Rotate(new Vector3(0, 180, 0));
					}
					else
					{
						transform.Rotate(new Vector3(0, 180, 0));
					}
				}
			}

			if (unitHudPosition != null)
			{
				// The HUD comes from a pool keyed by Id, is parented under the HUD anchor with its
				// local transform reset, and goes back to the pool in the DEATH case of SetState.
				m_UnitHud = GameManager_Local.Instance.GetUnitHud(Id);
				m_UnitHud.transform.SetParent(unitHudPosition, false);
				m_UnitHud.transform.localPosition = Vector3.zero;
				m_UnitHud.transform.localEulerAngles = Vector3.zero;
				m_UnitHud.transform.localRotation = Quaternion.identity;
				m_UnitHud.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

				m_UnitHud.Init(m_UnitData.level, team);

				if (m_ViewData.specialAttackIcon != null && m_ViewData.specialAttackIcon.isNotNull())
				{
					// The icon arrives asynchronously and is set when the sprite has loaded.
					DalleNiaCaching.inGameSprites.Get(m_ViewData.specialAttackIcon).Then((spr) =>
					{
						m_UnitHud.SetSpecialAttackIcon(spr);
					});
				}

				m_UnitHud.updateHud(unit.Essential, unit.SegmentedHealth);

				// The camera follows the player's essential unit, and its offset grows by the
				// unit's height on each such Init.
				if (unit.Essential && unit.team == GameConstants.PLAYER_TEAM)
				{
					camController.target = transform;
					camController.unit = unit;
					camController.offset += (float)unit.position.y;
				}
			}

			if (reticlePrefab != null)
			{
				// Only leaders and essential units get a reticle; it starts hidden and
				// ActivateSpecialAttack shows it.
				if (unit.IsLeader() || unit.Essential)
				{
					GameObject listener = GameObject.Instantiate(reticlePrefab);
					listener.transform.SetParent(transform, false);
					listener.transform.localScale = new Vector3(0.65f, 0.65f, 0.65f);
					listener.transform.localPosition = new Vector3(0.0f, 0.02f, 0.0f);

					m_UnitReticle = listener.GetComponent<UnitReticle>();
					m_UnitReticle.gameObject.SetActive(false);
				}
			}
		}

		//fun kind of experiment with systems, another valid solution would simply have the ball check if it's ready in fixed update and fire right then
		public void FixedUpdate()
		{
			// The loop runs backwards so that RemoveAt does not skip the entry that slides into
			// the freed index; each projectile is handed over once, on the first frame Fired
			// returns true.
			for (int i = currentProjectiles.Count - 1; i >= 0; i--)
			{
				if (currentProjectiles[i].Fired())
				{
					GameManager_Local.Instance.FireProjectile(currentProjectiles[i]);
					currentProjectiles.RemoveAt(i);
				}
			}

		}

		/// <summary>
		/// alpha blends from lastPosition at 0 to currentPosition at 1, and any difference between
		/// the two counts as moving for the animator.
		/// </summary>
		public virtual void UpdatePosition(Vector3 lastPosition, Vector3 currentPosition, float alpha)
		{

			var change = lastPosition - currentPosition;
			bool move = change.magnitude > 0;

			if (anim != null && anim.gameObject.activeSelf)
			{
				anim.SetBool("moving", move);
			}
			var worldPos = Vector3.Lerp(lastPosition, currentPosition, alpha);

			float speed = (float)currentMovementSpeed;
			// During ENTER_BATTLE the raw ability movement speed goes straight to the animator.
			if (state != GameUnit.State.ENTER_BATTLE)
			{
				speed = state == GameUnit.State.ENTER_BATTLE || state == GameUnit.State.VICTORY_POSE ? 1.0f : (float)currentMovementSpeed;
				if (slowMod < 1)
				{
					speed *= (float)slowMod;
				}
				if (speedMod > 1)
				{
					speed *= (float)speedMod;
				}

				float gamestateMoveSpeed = 1.0f;
				if (baseAbility != null)
				{
					gamestateMoveSpeed = (float)baseAbility.MovementSpeed <= 0 ? 1 : (float)baseAbility.MovementSpeed;
				}

				bool bPartialSpeedDueToAttack = m_UnitData.ID == 10100;
				// The SLOW tier speed is subtracted and the result clamped to 0..1, and a unit
				// that did not move gets 0.
				speed = move ? Mathf.Clamp01(speed - (float)GameConstants.GetUnitSpeed(UnitSpeed.SLOW)) : 0;

				//only move-- don't go backwards, even if partial speed forces a value under 0
				speed = Mathf.Abs(speed);
			}

			if (anim != null && anim.gameObject.activeSelf)
			{
				anim.SetFloat("move_speed", speed);
			}

			// The interpolated position is written as the local position.
			transform.localPosition = worldPos;
		}

		/// <summary>
		/// LerpAngle takes the shorter way round: from 350 to 10 at alpha 0.5 it gives 360, the
		/// same as 0, rather than 180.
		/// </summary>
		public virtual void UpdateRotation(float lastfacingDir, float currfacingDir, float alpha)
		{
			if (Rotates())
			{
				float angle = Mathf.LerpAngle(lastfacingDir, currfacingDir, alpha);
				RotatingObject().transform.localRotation = Quaternion.Euler(0, angle, 0);
			}
		}

		public void PullSpecialButtonForward(bool forward)
		{
			// The button is pulled only while the charge attack is ready.
			if (m_UnitHud != null && m_UnitHud.ChargeAttackReady())
			{
				m_UnitHud.PullSpecialButtonForward(forward);
			}
		}

		/// <summary>
		/// Forward raises the sorting order to 100 and the render queue to 2999 for every renderer
		/// and canvas under go, and back resets them to 0 and -1; the 1.25 scale always applies to
		/// this avatar itself, so FX callers pass changeScale false.
		/// </summary>
		public void PullForward(bool forward, bool changeScale = true, GameObject go = null)
		{
			// Remembered so FX spawned later can be pulled forward to match.
			pulledForward = forward;

			if (go == null)
			{
				go = gameObject;
			}

			var rends = go.GetComponentsInChildren<Renderer>();
			foreach (var rend in rends)
			{
				if (forward)
				{
					rend.sortingOrder = 100;
				}
				else
				{
					rend.sortingOrder = 0;
				}

				for (int i = 0; i < rend.materials.Length; i++)
				{
					if (forward)
					{
						rend.materials[i].renderQueue = 2999;
					}
					else
					{
						rend.materials[i].renderQueue = -1;
					}
				}
			}

			if (forward && changeScale != false)
			{
				transform.localScale = baseSize * sizeModifier * 1.25f;
			}
			else
			{
				transform.localScale = baseSize * sizeModifier;
			}

            Canvas[] canvasList = go.GetComponentsInChildren<Canvas>();
            foreach (var canvas in canvasList)
            {
                if (forward)
                {
                    canvas.sortingOrder = 100;
                }
                else
                {
                    canvas.sortingOrder = 0;
                }
            }

            // On a projectile avatar every call, forward or back, routes all sounds to the player
            // charge mixer group.
            if (this is UnitProjectileAvatar)
			{
				basicAttackMixer = playerchargeAttackMixer;
				chargeAttackMixer = playerchargeAttackMixer;
				deathMixer = playerchargeAttackMixer;
				movementMixer = playerchargeAttackMixer;
				introMixer = playerchargeAttackMixer;
				victoryMixer = playerchargeAttackMixer;
			}
		}

		bool isDefaultColor = true;
		/// <summary>
		/// Every renderer gets the same block with the new colour; isDefaultColor lets
		/// UpdateStatusEffects skip the write when the unit is already untinted.
		/// </summary>
		public void ChangeColor(Color newColor)
		{
			foreach (Renderer r in FXrenderers)
			{
				FXColor.SetColor(FXColorID, newColor);
				r.SetPropertyBlock(FXColor);
			}

			isDefaultColor = newColor == defaultColor;
		}

		public GameUnit.State GetState()
		{
			return state;
		}

		/// <summary>
		/// Layer weights are cleared first, then the state's case runs, then the animator's state
		/// parameter and the state field are set, so a case can compare against the previous state.
		/// </summary>
		public virtual void SetState(GameUnit.State newState)
		{
			if (anim != null && anim.gameObject.activeSelf)
			{
				if (newState != GameUnit.State.ATTACKING)
				{
					AttackIndex = 0;
					anim.SetLayerWeight((int)AnimationLayers.ATTACK_LAYER, 0);
				}

                if (newState != GameUnit.State.SUMMON)
				{
					anim.SetLayerWeight((int)AnimationLayers.ARM_HEAD_LAYER, 0);
				}
			}

			switch (newState)
			{
				// While the animator's object is inactive, the parameter writes at the top and
				// bottom of this method are skipped.
				case GameUnit.State.SPAWN_INTRO_DELAY:
					{
						if (anim)
						{
							anim.gameObject.SetActive(false);
						}
						break;
					}
				case GameUnit.State.SPAWN_INTRO:
					{
						if (anim)
						{
							anim.gameObject.SetActive(true);
						}

						// Indexing with [0] relies on the mixer holding at least one group
						// matching the name.
						GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_intro, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(introMixer)[0]);
						break;
					}
				case GameUnit.State.VICTORY_POSE:
					{
						if (m_UnitHud)
						{
							m_UnitHud.activateHealthBar(false);
						}

						GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_victory, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(victoryMixer)[0]);
						break;
					}

				case GameUnit.State.IDLE:
					{
						if (unit != null)
						{
							// The spawned event is sent only on the change from a spawn state to
							// idle, and FX for the on-spawn ability play only when that ability is
							// still the current one.
							if (state.Equals(GameUnit.State.SPAWN_INTRO) || state.Equals(GameUnit.State.SPAWN_INTRO_DELAY))
							{
								EventManager.Instance.Send(new UnitSpawnedEvent((UnitName)unit.unitDataId));

								if (unit.currentAbility.AbilityId == unit.onSpawnAbility.AbilityId)
								{
									var spawnAtStart = GameManager_Local.Instance.addUnitFXObj_OnSource((AbilityId)currentAbility.ID, this, team);
									if (spawnAtStart != null)
									{
										PullForward(pulledForward, false, spawnAtStart.gameObject);
									}
								}
							}
						}

						if (anim != null)
						{
							anim.SetBool("attack", false);
                            anim.SetBool("summon", false);
						}

						break;
					}

				case GameUnit.State.SUMMON:
					{
						if (anim != null)
						{
							anim.SetLayerWeight((int)AnimationLayers.ARM_HEAD_LAYER, 1);
							anim.SetInteger("summon_anim", 0);
							anim.SetBool("summon", true);
							if (m_UnitData.unitType == GameUnitData.UnitType.LEADER && GameAbilityData.ChargeSummon(currentAbility.attackType))
							{
								HideChargeAttack = false;
								if (team == Shared.GameConstants.PLAYER_TEAM)
								{
									GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_chargeAttack, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(playerchargeAttackMixer)[0]);
								}
								else
								{
									GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_chargeAttack, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(chargeAttackMixer)[0]);
								}
							}
						}
						break;
					}

				case GameUnit.State.ATTACKING:
					{
						// Charge attacks and spells restart the animation cycle, let the charge UI
						// show again and use the charge sound, with a separate mixer group for the
						// player's team.
						if (GameAbilityData.ChargeAttack(currentAbility.attackType) || GameAbilityData.ChargeSpell(currentAbility.attackType))
						{
							HideChargeAttack = false;
							AttackIndex = 0;

							if (team == Shared.GameConstants.PLAYER_TEAM)
							{
								GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_chargeAttack, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(playerchargeAttackMixer)[0]);
							}
							else
							{
								GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_chargeAttack, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(chargeAttackMixer)[0]);
							}
						}
						else if (m_ViewData.soundFX_basicAttack != null && m_ViewData.soundFX_basicAttack.Length > 0)
						{
							// The sound follows the attack index; with 3 sounds, index 4 plays
							// sound 1.
							GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_basicAttack[AttackIndex % m_ViewData.soundFX_basicAttack.Length], GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(basicAttackMixer)[0]);
						}

						if (anim != null)
						{
							anim.SetLayerWeight((int)AnimationLayers.ATTACK_LAYER, 1);
							anim.SetBool("attack", true);

							UnitAvatar target = null;
							if (currentTarget != null)
							{
								target = GameManager_Local.Instance.GetUnitAvatar(currentTarget.id);
							}

							// A base attack whose target's aim point sits above the first spawn
							// point uses animation 3 with an angle of 1 − spawnY / targetY; spawn
							// height 1 and target height 2 give 0.5, clamped to 0..1.
							if (currentAbility.ID == baseAbility.ID && projectileSpawnPts.Length > 0 && target != null && target.projectileTargetPosition.position.y > projectileSpawnPts[0].position.y)
							{
								anim.SetInteger("attack_anim", 3);
								float reachForSkyAngle = 1 - projectileSpawnPts[0].position.y / target.projectileTargetPosition.position.y;
								anim.SetFloat("attack_angle", Mathf.Clamp(reachForSkyAngle, 0, 1));
							}
							else
								anim.SetInteger("attack_anim", currentAbility.attackAnimID);
							anim.SetInteger("attack_index", AttackIndex);
							anim.SetTrigger("attack");
						}

						Vector3 worldPosition = targetPosition;
						// With no target, or for an area centred on the caster, the ground FX go
						// at the unit's own position.
						if (currentTarget == null || currentAbility.aoeFromSelf)
						{
							GameManager_Local.Instance.ConvertGameStateToWorldPosition(unit.position, out worldPosition);
						}
						else
						{
							GameManager_Local.Instance.ConvertGameStateToWorldPosition(currentTarget.position, out worldPosition);
						}

						AbilityId FXId = (AbilityId)currentAbility.ID;
						// The captain's base ability shows the FX of the captain ability chosen by
						// this team's player.
						if (FXId == AbilityId.CAPTAIN_BASE)
						{
							FXId = GameManager_Local.Instance.GetCurrentGameState().players[team].captainAbilityId;
						}

						UnitFXObj groundfx = GameManager_Local.Instance.addUnitFXObj_Ground(FXId, worldPosition, team);
						if (groundfx != null)
						{
                            PullForward(pulledForward, false, groundfx.gameObject);
						}

						//addUnitFXObj_OnSource instantiates a FX obj from a list of unitFXs that are child objects to the unit
						//those then get sent through PullForward (with a gameObject param)
						UnitFXObj sourcefx = GameManager_Local.Instance.addUnitFXObj_OnSource(FXId, this, team);
						if (sourcefx != null)
						{
							PullForward(pulledForward, false, sourcefx.gameObject);
						}

						// Example: with MAX_ANIMATIONS_PER_ATTACK 4, successive attacks use
						// indices 0, 1, 2, 3, 0.
						AttackIndex = (AttackIndex + 1) % GameConstants.MAX_ANIMATIONS_PER_ATTACK;
						break;
					}

				case GameUnit.State.DEATH:
					{
						// The HUD goes back to the pool and the reference is cleared before Health
						// is set to 0, so the setter skips all HUD updates from here on.
						if (m_UnitHud != null)
						{
							GameManager_Local.Instance.CleanupUnitHudPool(m_UnitHud);
							m_UnitHud = null;
						}

						effects.Clear();

						Health = 0;

						// Without an animator no death clip can trigger removal in Update, so
						// destruction is scheduled here after 2 seconds.
						if (anim == null)
						{
							RemoveUnit(2.0f);
						}
						else
						{
							GameManager_Local.Instance.PlaySoundFX(audioSourceSFX, m_ViewData.soundFX_death, GameManager_Local.Instance.gamePlayAudioMixer.FindMatchingGroups(deathMixer)[0]);
						}
						EventManager.Instance.Send(new UnitKilledEvent((UnitName)unit.unitDataId));
						break;
					}

				case GameUnit.State.ACTIVATE:
					{
						break;
					}
			}


			if (anim != null && anim.gameObject.activeSelf)
			{
				anim.SetInteger("state", (int)newState);
			}
			state = newState;
		}

		public virtual void setMoveSpeed(float speed)
		{
			moveSpeed = speed;
		}

		/// <summary>
		/// Instant-spawn abilities keep the previous movement speed; the animator is told whether
		/// the new ability carries a movement ability.
		/// </summary>
		public virtual void ApplyAbilty(GameAbilityData ability)
		{
			currentAbility = ability;
			if (!GameAbilityData.InstantSpawn(currentAbility.attackType))
			{
				currentMovementSpeed = currentAbility.MovementSpeed;
			}

			AttackIndex = 0;
            if (anim != null) {
				anim.SetBool("movementAbility", currentAbility.movementAbilityId != AbilityId.NONE);
			}
		}

		/// <summary>
		/// The base version waits one frame and ends.
		/// </summary>
		public virtual IEnumerator RemoveAbilityCo()
		{
			yield return null;
		}

		/// <summary>
		/// Set when the special attack is pressed and cleared when a charge attack or charge summon
		/// state begins; while set, ActivateSpecialAttack does nothing.
		/// </summary>
		public bool HideChargeAttack { get; private set; }
		/// <summary>
		/// pct is the charge progress, where 1 or more means ready; only team 0 gets the button,
		/// while the reticle tracks progress for any unit that has one.
		/// </summary>
		public virtual void ActivateSpecialAttack(float pct)
		{
			if (HideChargeAttack)
			{
				return;
			}

			if (m_UnitHud != null)
			{
				if (pct >= 1)
				{
					m_UnitHud.activateHealthBar(currentAbility.ID == baseAbility.ID);
				}

				m_UnitHud.ActivateChargeAttack(pct >= 1 && team == 0);
				if (m_UnitHud.ChargeAttackReady())
				{
					// Existing listeners are removed first, so repeated calls while ready leave
					// exactly one handler on the button.
					m_UnitHud.specialAttackBtn.onClick.RemoveAllListeners();
					m_UnitHud.specialAttackBtn.onClick.AddListener(() => { PressSpecialAttackButton(); });
				}
			}

			if (m_UnitReticle != null)
			{
				if (!m_UnitReticle.gameObject.activeSelf)
				{
					m_UnitReticle.gameObject.SetActive(true);
				}

				m_UnitReticle.UpdateSpecialAttackReticle(pct);
			}
		}

		/// <summary>
		/// Without a target the ability is placed at the origin; the special ability is rebuilt
		/// from the unit's level and rarity, and the account's counter of used specials goes up by
		/// one.
		/// </summary>
		void PressSpecialAttackButton()
		{
			Vector3 FXObjectPosition = new Vector3();
			if (currentTarget != null)
			{
				GameManager_Local.Instance.ConvertGameStateToWorldPosition(currentTarget.position, out FXObjectPosition);
			}

			GameManager_Local.Instance.UseAbility(team, GameAbilityData.Get(m_UnitData.specialAbilityId, m_UnitData.level, m_UnitData.rarity), FXObjectPosition);

			EventManager.Instance.Send(new SpecialAttackUsedEvent());
			m_UnitHud.specialAttackBtn.gameObject.SetActive(false);
			m_UnitReticle.gameObject.SetActive(false);
			HideChargeAttack = true;

			AccountManager.Current.deploySupers += 1;
		}

		public virtual bool IsDead()
		{
			return state == GameUnit.State.DEATH;
		}

		public void findFXonChar()
		{
			// Inactive children are included, and results are appended without clearing the list.
			var fxObjs = gameObject.GetComponentsInChildren<UnitFXObj>(true);
			foreach (var fxObj in fxObjs)
			{
				unitFXList.Add(fxObj);
			}
		}

		/// <summary>
		/// Three shake presets lasting 0.1, 0.25 and 0.75 seconds, all with no delay.
		/// </summary>
		void PlayScreenShakeShort(float intensity)
		{
			GameManager_Local.Instance.PlayScreenShake(0.1f, intensity, 0);
		}


		void PlayScreenShake(float intensity)
		{
			GameManager_Local.Instance.PlayScreenShake(0.25f, intensity, 0);
		}

		void PlayScreenShakeLong(float intensity)
		{
			GameManager_Local.Instance.PlayScreenShake(0.75f, intensity, 0);
		}

		/// <summary>
		/// Names match by substring; an enemy unit prefers an object whose name contains the name
		/// plus "_enemy" and otherwise falls back to the first plain match, which can itself be an
		/// "_enemy" object because Contains also matches it.
		/// </summary>
		UnitFXObj GetUnitFX(string particleName)
		{

			UnitFXObj fxObj = unitFXList.Find(x => x.name.Contains(particleName));
			if (team == GameConstants.ENEMY_TEAM)
			{
				particleName += "_enemy";

				UnitFXObj particleEnemy = unitFXList.Find(x => x.name.Contains(particleName));
				if (particleEnemy != null)
				{
					fxObj = particleEnemy;
				}
			}

			return fxObj;
		}

		/// <summary>
		/// The start position is recorded only on the first call during death; a position of
		/// exactly 0 leaves Update's test at false. Materials that have _Mode and are not already
		/// at mode 2 are switched to the Fade blend mode.
		/// </summary>
		void PlayFadeOnDeathFX()
		{
			if (fadeOnDeathStartTime < 0 && state == GameUnit.State.DEATH)
			{
				fadeOnDeathStartTime = anim.GetCurrentAnimatorStateInfo(0).normalizedTime % 1;
			}
			{
				SkinnedMeshRenderer[] rends = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
				for (int i = 0; i < rends.Length; i++)
				{
					for (int j = 0; j < rends[i].materials.Length; j++)
					{
						if (rends[i].materials[j].HasProperty("_Mode") && rends[i].materials[j].GetFloat("_Mode") != 2)
						{
							StandardShaderUtils.ChangeRenderMode(rends[i].materials[j], StandardShaderUtils.BlendMode.Fade);
						}
					}
				}
			}
		}

		void PlayParticleFX(string particleName)
		{
			var fxObj = GetUnitFX(particleName);
			if (fxObj != null)
			{
				if (pulledForward == true)
				{
					PullForward(true, false, fxObj.gameObject);
				}

				// Turning the object off and on restarts any effect it plays on enable before each
				// particle system is played.
				fxObj.gameObject.SetActive(false);
				fxObj.gameObject.SetActive(true);
				foreach (var particle in fxObj.gameObject.GetComponentsInChildren<ParticleSystem>())
				{
					particle.Play();
				}

				if (fxObj.screenShakeDuration > 0)
				{
					GameManager_Local.Instance.PlayScreenShake(fxObj.screenShakeDuration, fxObj.screenShakeIntensity, fxObj.screenShakeDelay);
				}
			}
		}

		void StopParticleFX(string particleName)
		{
			var fxObj = GetUnitFX(particleName);
			if (fxObj != null)
			{
				foreach (var particle in fxObj.gameObject.GetComponentsInChildren<ParticleSystem>())
				{
					particle.Stop();
				}

				fxObj.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// A separate instance is spawned through the game manager at the aim point instead of
		/// playing the child object.
		/// </summary>
		void PlayDeathParticleFX(string particleName)
		{
			var fxObj = GetUnitFX(particleName);
			if (fxObj != null)
			{
				var instanceFX = GameManager_Local.Instance.addIndependentParticleFX(fxObj.gameObject, projectileTargetPosition.position, true);
				if (instanceFX != null)
				{
					if (pulledForward == true)
					{
						PullForward(true, false, instanceFX);
					}
				}

				if (fxObj.screenShakeDuration > 0)
				{
					GameManager_Local.Instance.PlayScreenShake(fxObj.screenShakeDuration, fxObj.screenShakeIntensity, fxObj.screenShakeDelay);
				}
			}
		}


		/// <summary>
		/// The current ability's placement X and Y map to world X and Z on the ground plane.
		/// </summary>
		void PlayParticleFXatTarget(string particleName)
		{
			var fxObj = GetUnitFX(particleName);
			if (fxObj != null)
			{
				GameUnit guint = GameManager_Local.Instance.GetUnitWithID(Id);
				var instanceFX = GameManager_Local.Instance.addIndependentParticleFX(fxObj.gameObject, new Vector3((float)guint.currentAbility.PlacementPosX, 0, (float)guint.currentAbility.PlacementPosY), false);
				if (instanceFX != null)
				{
					if (pulledForward == true)
					{
						PullForward(true, false, instanceFX);
					}
				}

				if (fxObj.screenShakeDuration > 0)
				{
					GameManager_Local.Instance.PlayScreenShake(fxObj.screenShakeDuration, fxObj.screenShakeIntensity, fxObj.screenShakeDelay);
				}
			}
		}

		/// <summary>
		/// Same as PlayParticleFXatTarget but placed at the unit's target position.
		/// </summary>
		void PlayParticleFXonTarget(string particleName)
		{
			var fxObj = GetUnitFX(particleName);
			if (fxObj != null && GameManager_Local.Instance != null)
			{
				GameUnit guint = GameManager_Local.Instance.GetUnitWithID(Id);
				var instanceFX = GameManager_Local.Instance.addIndependentParticleFX(fxObj.gameObject, new Vector3((float)guint.targetPosition.x, 0, (float)guint.targetPosition.y), false);
				if (instanceFX != null)
				{
					if (pulledForward == true)
					{
						PullForward(true, false, instanceFX);
					}
				}

				if (fxObj.screenShakeDuration > 0)
				{
					GameManager_Local.Instance.PlayScreenShake(fxObj.screenShakeDuration, fxObj.screenShakeIntensity, fxObj.screenShakeDelay);
				}
			}
		}

		/// <summary>
		/// The door FX is scaled to the unit's body radius, placed at the avatar, and destroyed 2
		/// seconds later.
		/// </summary>
		void PlayFloorDoorFX()
		{
			if (GameManager_Local.Instance != null)
			{
				GameObject fxObj = GameManager_Local.Instance.GetFloorDoorFX();
				if (fxObj != null)
				{
					if (pulledForward == true)
					{
						PullForward(true, false, fxObj);
					}
					float scale = (float)m_UnitData.bodyRadius;
					fxObj.transform.localScale = new Vector3(scale, scale, scale);

					fxObj.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
					fxObj.SetActive(true);

					Destroy(fxObj, 2);
				}
			}
		}

		/// <summary>
		/// element keys the visuals dictionary while elements selects the FX prefab and the ice
		/// special cases; TAUNT and INVISIBLE get a fixed duration of 1 and only toggle HUD icons.
		/// </summary>
		public void AddStatusEffect(GameAbilityData.StatusEffect effect, GameAbilityData.AbilityElement element, Fix64 duration, Fix64 modifier, GameAbilityData.AbilityElement elements)
		{
			var newEffect = new GameAbilityData.StatusEffectData
			{
				effect = effect,
				element = element,
				duration = duration,
				modifier = modifier,
			};

			if (effect == GameAbilityData.StatusEffect.ARMOR_BUFF)
			{			
				if (ArmourEffect == null)
					ArmourEffect = newEffect;
				else
				{
					// Stacking adds points up to MAX_ARMOUR and replaces the duration: 2 + 3 with
					// a cap of 4 gives 4, while the HUD receives the newly added amount.
					ArmourEffect.modifier = (Fix64)Math.Min((float)(ArmourEffect.modifier + newEffect.modifier), (float)GameConstants.MAX_ARMOUR);
					ArmourEffect.duration = newEffect.duration;
				}

				m_UnitHud.SetArmour((int)modifier);
			}
			else if (effect == GameAbilityData.StatusEffect.TAUNT)
			{
				newEffect.duration = 1;
				m_UnitHud.ShowTauntIcon(true);
			}
			else if (effect == GameAbilityData.StatusEffect.INVISIBLE)
			{
				newEffect.duration = 1;
				m_UnitHud.ShowDetauntIcon(true);
			}
			else if (!statusEffectVisuals.ContainsKey(effect) || !statusEffectVisuals[effect].ContainsKey(element))
			{
				// Returning here also skips adding the effect to the list, so the effect has no
				// gameplay timer on this avatar.
				if (projectileSpawnPts == null || projectileSpawnPts.Length == 0)
				{
					return;
				}
			
				var fx = GameManager_Local.Instance.getFX(effect, elements);

				if (fx != null)
				{
					// Ice stuns become a freeze parented to the avatar that lasts the effect's
					// duration; other stuns sit at the HUD anchor.
					if (effect == GameAbilityData.StatusEffect.STUN)
					{
						if (effect == GameAbilityData.StatusEffect.STUN && elements == GameAbilityData.AbilityElement.ICE)
						{
							AddFreezeEffect(fx, (float)duration);
						}
						else
						{
							fx.gameObject.transform.SetParent(unitHudPosition, true);
						}
					}
					else
					{
						// Other effects attach to the aim point while the current ability is
						// airborne, otherwise to the avatar root.
						if (currentAbility.airborne)
						{
							fx.gameObject.transform.SetParent(projectileTargetPosition, true);
						}
						else
						{
							fx.gameObject.transform.SetParent(gameObject.transform, true);
						}
					}

					fx.gameObject.transform.rotation = fx.gameObject.transform.parent.rotation;
					fx.gameObject.transform.position = Vector3.zero;
					fx.gameObject.transform.localPosition = Vector3.zero;
					fx.gameObject.SetActive(true);
					fx.name = GameManager_Local.Instance.statusFXParticles[effect][elements].name;

					if (effect == GameAbilityData.StatusEffect.SLOW && elements == GameAbilityData.AbilityElement.ICE)
					{
						AddChillEffect(fx);
					}
					else
					{
						// Dividing by the avatar's scale gives the FX the body radius in world
						// units: a radius of 1.5 on an avatar scaled 3 gives a local scale of 0.5.
						float scale = (float)m_UnitData.bodyRadius;
						scale /= gameObject.transform.localScale.x;
						fx.gameObject.transform.localScale = new Vector3(scale, scale, scale);
					}

					if (!statusEffectVisuals.ContainsKey(effect))
					{
						var dict = new ElementEffectsDict();
						dict.Add(element, fx);
						statusEffectVisuals.Add(effect, dict);
					}
					else
					{
						statusEffectVisuals[effect].Add(element, fx);
					}
				}
			}

			if (statusEffectVisuals.ContainsKey(effect) && statusEffectVisuals[effect].ContainsKey(element))
			{
				statusEffectVisuals[effect][element].SetActive(true);

				var ps = statusEffectVisuals[effect][element].GetComponentsInChildren<ParticleSystem>();
				if (ps != null)
				{
					foreach (var p in ps)
					{
						if(p != null) p.Play();
					}
				}
			}

			// Effect values are compared as bit flags, so a new effect is dropped when any active
			// entry shares a flag bit; a second SLOW neither refreshes the duration nor changes
			// the modifier.
			var fxMatch = effects.Find(x => ((x.effect & newEffect.effect) != 0));
			if (fxMatch == null)
			{
				effects.Add(newEffect);
			}
		}

		/// <summary>
		/// Each ShapeModule is a handle to its particle system, so setting fields on the array
		/// copies still changes the systems; skinned mesh shapes are bound to the first skinned
		/// renderer found.
		/// </summary>
		public void AddChillEffect(GameObject fxObj)
		{
			var fxShapes = fxObj.GetComponentsInChildren<ParticleSystem>();
			var shapes = new ParticleSystem.ShapeModule[fxShapes.Length];
			int shapeIndex = 0;

			foreach (var ps in fxShapes)
			{
				shapes[shapeIndex] = ps.shape;
				shapeIndex++;
			}

			var skin = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
			if (skin != null)
			{
				for (int i = 0; i < shapes.Length; i++)
				{
					if (shapes[i].shapeType == ParticleSystemShapeType.SkinnedMeshRenderer)
					{
						shapes[i].skinnedMeshRenderer = skin;
						shapes[i].enabled = true;
					}
				}
			}
		}

		/// <summary>
		/// The particle lifetime is set to the freeze duration, then the FX is reparented to the
		/// avatar keeping its world position.
		/// </summary>
		public void AddFreezeEffect(GameObject fxObj, float duration)
		{
			var frozenFX = fxObj.GetComponentInChildren<ParticleSystem>();

			if (frozenFX != null)
			{
				var main = frozenFX.main;
				main.startLifetime = duration;
			}

			fxObj.gameObject.transform.SetParent(gameObject.transform, true);
		}

		GameObject onHoloFX;
		float holoIntroPeriod = 0;
		StandardShaderUtils.BlendMode[,] blendModeStorage;
		/// <summary>
		/// Appends the holographic material as an extra last slot on every skinned renderer, saves
		/// each material's blend mode from slot 1 onward, and switches those materials to Fade at
		/// alpha 0 for Update's intro to raise.
		/// </summary>
		public void AddHolographicEffect()
		{
			onHoloFX = GameManager_Local.Instance.getHoloFX();

			onHoloFX.gameObject.transform.SetParent(transform, false);
			onHoloFX.gameObject.transform.rotation = onHoloFX.gameObject.transform.parent.rotation;
			onHoloFX.gameObject.transform.position = Vector3.zero;
			onHoloFX.gameObject.transform.localPosition = Vector3.zero;
			onHoloFX.name = GameManager_Local.Instance.onHoloFX.name;
			onHoloFX.gameObject.SetActive(false);

			var shapes = onHoloFX.GetComponentsInChildren<ParticleSystem>();
			var shapeModules = new ParticleSystem.ShapeModule[shapes.Length];
			int shapeIndex = 0;
			foreach (var ps in shapes)
			{
				shapeModules[shapeIndex] = ps.shape;
				shapeModules[shapeIndex].enabled = false;
				shapeIndex++;
			}

			holoIntroPeriod = 0;
			SkinnedMeshRenderer[] rends = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();
			int maxMaterialSize = 0;
			foreach (SkinnedMeshRenderer sk in rends)
			{
				if (sk.materials.Length > maxMaterialSize)
				{
					maxMaterialSize = sk.materials.Length;
				}
			}
			// Sized by the largest material count, so rows for renderers with fewer materials
			// leave their tail unused.
			blendModeStorage = new StandardShaderUtils.BlendMode[rends.Length, maxMaterialSize];

			for (int i = 0; i < rends.Length; i++)
			{
				// Every shape module is still disabled when the first renderer is processed, so
				// all of them bind to that renderer and later renderers find none free.
				for (int j = 0; j < shapeModules.Length; j++)
				{
					if (!shapeModules[j].enabled)
					{
						shapeModules[j].skinnedMeshRenderer = rends[i];
						shapeModules[j].enabled = true;
					}
				}

				Material[] tempMat = new Material[rends[i].materials.Length + 1];
				for (int j = 0; j < rends[i].materials.Length; j++)
				{
					tempMat[j] = rends[i].materials[j];
					if (j > 0)
					{
						blendModeStorage[i, j] = (StandardShaderUtils.BlendMode)(int)tempMat[j].GetFloat("_Mode");
						StandardShaderUtils.ChangeRenderMode(tempMat[j], StandardShaderUtils.BlendMode.Fade);
						Color col = tempMat[j].color;
						tempMat[j].color = new Color(col.r, col.g, col.b, 0);
					}
				}
				tempMat[tempMat.Length - 1] = GameManager_Local.Instance.getHoloMats();
				rends[i].materials = tempMat;
			}
		}

		/// <summary>
		/// Stops every particle system under the avatar without deactivating any object.
		/// </summary>
		public void StopParticleFX()
		{
			var particles = GetComponentsInChildren<ParticleSystem>();
			foreach (var particle in particles)
			{
				particle.Stop();
			}
		}

		bool removed = false;
		/// <summary>
		/// The flag keeps Update from scheduling the destroy again on every later frame of the
		/// death clip.
		/// </summary>
		public virtual void RemoveUnit(float deathTimeDelay = 2.0f)
		{
			DestroyObject(gameObject, deathTimeDelay);
			removed = true;
		}

		/// <summary>
		/// Cast to int as SetLayerWeight indices: ATTACK_LAYER is 1 and ARM_HEAD_LAYER is 3,
		/// matching the layers Update reads for attack and summon.
		/// </summary>
		public enum AnimationLayers
		{
			BASE_LAYER,
			ATTACK_LAYER,
			ATTACK_LAYER_BIPED,
			ARM_HEAD_LAYER,
			CHARACTER_MENU_LAYER,
		}

		public void UpdateLayerMask(string layer)
		{
			if (model)
			{
				// The layer is found by name and applied to the model and all its children.
				ClientUtils.SetLayerRecursively(model.gameObject, LayerMask.NameToLayer(layer));
			}
		}

		public void UpdateStatusEffects()
		{
			// The animator is re-enabled every frame and disabled again below while a stun is
			// active, so animation freezes only as long as a stun remains in the list.
			if (anim)
			{
				anim.enabled = true;
			}

			numRages = 0;
			slowMod = 1;
			speedMod = 1;
			numSpeeds = 0;

			// The loop runs backwards so RemoveAt keeps later indices valid, and each effect loses
			// one frame of duration per pass.
			for (int i = effects.Count - 1; i >= 0; i--)
			{
				var effect = effects[i];
				effect.duration -= (Fix64)Time.deltaTime;
				// Expired armour is excluded here and falls through to the ARMOR_BUFF branch,
				// which also clears the HUD and ArmourEffect.
				if (effect.duration <= 0 && effect.effect != GameAbilityData.StatusEffect.ARMOR_BUFF)
				{
					if ((effect.effect == GameAbilityData.StatusEffect.SPEED && statusEffectVisuals.ContainsKey(GameAbilityData.StatusEffect.SPEED)) ||
						(effect.effect == GameAbilityData.StatusEffect.STUN && statusEffectVisuals.ContainsKey(GameAbilityData.StatusEffect.STUN)))
					{
						ElementEffectsDict dict = null;
						statusEffectVisuals.TryGetValue(effect.effect, out dict);

						GameObject fxObj = (dict == null)? null : dict[effect.element];

						if (fxObj != null)
						{
							fxObj.SetActive(true);
							var ps = fxObj.GetComponentsInChildren<ParticleSystem>();
							if (ps != null)
							{
								foreach (var p in ps)
								{
									// Expired speed and stun visuals stop emitting rather than
									// being hidden, so particles already alive play out.
									if (p != null) p.Stop(true, ParticleSystemStopBehavior.StopEmitting);
								}
							}
						}
					}
					else if ((effect.effect == GameAbilityData.StatusEffect.TAUNT))
					{
						m_UnitHud.ShowTauntIcon(false);
					}
					else if ((effect.effect == GameAbilityData.StatusEffect.INVISIBLE))
					{
						m_UnitHud.ShowDetauntIcon(false);
					}

					effects.RemoveAt(i);
				}
				else if (effect.effect == GameAbilityData.StatusEffect.STUN)
				{
					if (anim)
					{
						anim.enabled = false;
					}
				}
				else if (effect.effect == GameAbilityData.StatusEffect.DAMAGE_BUFF)
				{
					numRages++;
				}
				else if (effect.effect == GameAbilityData.StatusEffect.DAMAGE_DEBUFF)
				{
					numWeakens++;
				}
				else if (effect.effect == GameAbilityData.StatusEffect.ROOT)
				{
					numWeakens++;
				}
				else if (effect.effect == GameAbilityData.StatusEffect.SPEED)
				{
					if (effect.modifier > speedMod)
						speedMod = effect.modifier;
				}
				else if (effect.effect == GameAbilityData.StatusEffect.SLOW)
				{
					if (effect.modifier < slowMod)
						slowMod = effect.modifier;
				}
				else if (effect.effect == GameAbilityData.StatusEffect.ARMOR_BUFF)
				{
					if (effect.duration > 0)
					{
						if (ArmourEffect != null && statusEffectVisuals.ContainsKey(GameAbilityData.StatusEffect.ARMOR_BUFF))
                        {
							//all armor FX will follow the camera
							statusEffectVisuals[GameAbilityData.StatusEffect.ARMOR_BUFF][effect.element].transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward, Camera.main.transform.up);
						}
					}
					else
					{
						m_UnitHud.ClearArmour();
						effects.Remove(ArmourEffect);
						ArmourEffect = null;
					}
				}
			}

            var color = UpdateStatusEffectColor();

			if (recentlyDamaged)
			{
				// A new hit restarts the window while keeping the pulse phase: a duration of 0.5
				// with 0.7 s elapsed gives 0.5 + 0.2 = 0.7 s remaining.
				damagetakenVisualTimeRemaining = (float)GameConstants.DAMAGE_TAKEN_VISUAL_DURATION + (float)(damagetakenVisualTimeOccured % (double)GameConstants.DAMAGE_TAKEN_VISUAL_DURATION);
			}
			if (damagetakenVisualTimeRemaining > 0 && state != GameUnit.State.DEATH)
			{
				damagetakenVisualTimeRemaining -= Time.deltaTime;
				recentlyDamaged = false;
				if (damagetakenVisualTimeRemaining > 0)
				{
					// With a phase modifier of 1 the wave starts at sin(−π/2) + 1 = 0, so alpha is
					// 0 at the hit and reaches ALPHA_MODIFIER halfway through the duration.
					var angle = Math.PI * 2 * damagetakenVisualTimeOccured / (float)GameConstants.DAMAGE_TAKEN_VISUAL_DURATION - Math.PI / 2;
					angle *= (float)GameConstants.DAMAGE_TAKEN_PHASE_MODIFIER;
					var sinWave = Math.Sin(angle) + 1;
					sinWave *= (float)GameConstants.DAMAGE_TAKEN_ALPHA_MODIFIER / 2;
					color.a = (float)sinWave;

					damagetakenVisualTimeOccured = damagetakenVisualTimeOccured + Time.deltaTime;
				}
				else
				{
					//this is the only way it gets reset
					damagetakenVisualTimeOccured = 0;
				}
			}
			// The colour is written only when it differs from the default or the last write was a
			// tint, so an untinted unit does not reset its property blocks every frame.
			if (color != defaultColor || !isDefaultColor)
			{
				ChangeColor(color);
			}

		}

		/// <summary>
		/// The first match wins in the order frozen, stun, chill, slow, root, speed, damage buff,
		/// damage debuff; flags are tested bitwise, so combined flags match too, and a dead unit or
		/// one with no effects returns the default even right after a hit.
		/// </summary>
		public Color UpdateStatusEffectColor()
		{
			if (state == GameUnit.State.DEATH || effects.Count <= 0)
			{
				return defaultColor;
			}

			if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.STUN) != 0) && ((x.element & GameAbilityData.AbilityElement.ICE) != 0)))
			{
				return FROZEN;
			}
			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.STUN) != 0) ))
			{
				return STUN;
			}

			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.SLOW) != 0) && ((x.element & GameAbilityData.AbilityElement.ICE) != 0)))
			{
				return CHILL;
			}
			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.SLOW) != 0)))
			{
				return SLOW;
			}
			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.ROOT) != 0)))
			{
				return ROOT;
			}

			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.SPEED) != 0)))
			{
				return SPEED;
			}

			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.DAMAGE_BUFF) != 0)))
			{
				return DAMAGE_BUFF;
			}
			else if (effects.Exists(x => ((x.effect & GameAbilityData.StatusEffect.DAMAGE_DEBUFF) != 0)))
			{
				return DAMAGE_DEBUFF;
			}

			if (recentlyDamaged)
			{
				if (team == GameConstants.ENEMY_TEAM)
				{
					return DAMAGE_TAKEN_ENEMY;
				}

				return DAMAGE_TAKEN;
			}

			return defaultColor;
		}

		/// <summary>
		/// By default the whole avatar turns with its facing; RotatingObject is also the part
		/// rotated for enemy buildings in Init.
		/// </summary>
		public virtual bool Rotates()
		{
			return true;
		}

		public virtual GameObject RotatingObject()
		{
			return gameObject;
		}
	}
}
