/*
 * Defines the event payload types the game raises, each deriving from EventBase or
 * GameObjectIntentEventBase. Every constructor only copies its arguments into public fields, and
 * classes with no fields carry nothing but their type. Most of the GameObjectIntentEventBase
 * subclasses here also put a GameObject, such as a ModButton's, into the inherited
 * gameObjectIntent field. The matchers in TutorialEvents.cs compare an event's exact runtime type
 * with typeof, so a matcher built that way never accepts a subclass of one of these events.
 */
using DalleNia.UI;
using DalleNia.UI.Menus;

namespace DalleNia.Events {
	// A global event for target touches
	public class TargetTouchedEvent : EventBase {
		public TargetTouchedEvent() {

		}
	}

	/// <summary>
	/// Carries no data; this event and TargetTouchBlockerUpEvent are told apart only by their
	/// types, and each has its own type-only matcher in TutorialEvents.cs.
	/// </summary>
	public class TargetTouchBlockerDownEvent : EventBase {
		public TargetTouchBlockerDownEvent() {
		}
	}

	public class TargetTouchBlockerUpEvent : EventBase {
		public TargetTouchBlockerUpEvent() {
		}
	}

	public class MenuModeEvent : EventBase {
		public MenuModeEvent() {
		}
	}

	public class PointerUpEvent : EventBase {
		public PointerUpEvent() {
		}
	}

	public class LootMenuSummaryEvent : EventBase {
		public LootMenuSummaryEvent() {
		}
	}

	public class GameObjectHightlightUpEvent : EventBase {
		public GameObjectHightlightUpEvent() {
		}
	}

	public class GameObjectHightlightDownEvent : EventBase {
		public GameObjectHightlightDownEvent() {
		}
	}

	public class PointerClearedEvent : EventBase {
		public PointerClearedEvent() {
		}
	}

	public class CloseInboxEvent : EventBase {
		public CloseInboxEvent() {
		}
	}

	/// <summary>
	/// SceneLoadedEventData calls Equals on sceneName once the type matches, so a null sceneName
	/// here makes that matcher throw instead of returning false.
	/// </summary>
	public class SceneLoadedEvent : EventBase {
		public string sceneName;
		public SceneLoadedEvent( string sceneName ) {
			this.sceneName = sceneName;
		}
	}

	/// <summary>
	/// PopupOpenedEventData matches popupTypeName by exact, case-sensitive string equality, so the
	/// sender's spelling must agree with the tutorial data.
	/// </summary>
	public class PopupOpenedEvent : EventBase {
		public string popupTypeName;
		public PopupOpenedEvent( string popupTypeName ) {
			this.popupTypeName = popupTypeName;
		}
	}

	public class DialogOpenedEvent : EventBase {
		public string dialogTypeName;
		public DialogOpenedEvent( string dialogTypeName ) {
			this.dialogTypeName = dialogTypeName;
		}
	}

	/// <summary>
	/// A tutorial matcher configured with UnitName.NONE accepts this event for any character;
	/// otherwise the event's characterName must equal the matcher's.
	/// </summary>
	public class CharacterSelectedEvent : EventBase {
		public UnitName characterName;
		public CharacterSelectedEvent( UnitName characterName ) {
			this.characterName = characterName;
		}
	}

	public class TabClickedEvent : EventBase {
		public NavBarTab.TabId id;
		public TabClickedEvent( NavBarTab.TabId id ) {
			this.id = id;
		}
	}

	public class CharacterDeselectedEvent : EventBase {
		public UnitName characterName;
		public CharacterDeselectedEvent( UnitName characterName ) {
			this.characterName = characterName;
		}
	}

	public class NewDayEvent : EventBase {
		public NewDayEvent() {
		}
	}

	public class CurrentTeamShowEvent : EventBase {
		public bool show;

		public CurrentTeamShowEvent( bool show ) {
			this.show = show;
		}
	}

	public class PopupCloseEvent : EventBase {
		public string popupTypeName;
		public PopupCloseEvent( string popupTypeName ) {
			this.popupTypeName = popupTypeName;
		}
	}	

	public class DialogCloseEvent : EventBase {
		public string dialogTypeName;
		public DialogCloseEvent( string dialogTypeName ) {
			this.dialogTypeName = dialogTypeName;
		}
	}

	/// <summary>
	/// Carries both the new menu state and the menu's GameObject as gameObjectIntent;
	/// MissionChainMenuStateEventData compares only menuState.
	/// </summary>
	public class MissionChainMenuStateEvent : GameObjectIntentEventBase {
		public MissionChainMenu.MenuState menuState;

		public MissionChainMenuStateEvent( MissionChainMenu.MenuState menuState, UnityEngine.GameObject menu ) {
			this.menuState = menuState;
			gameObjectIntent = menu;
		}
	}

	/// <summary>
	/// LoadingScreenDoorEventData compares open exactly, so opening and closing need separate
	/// matchers, one configured true and one false.
	/// </summary>
	public class LoadingScreenDoorEvent : EventBase {
		public bool open;

		public LoadingScreenDoorEvent( bool open ) {
			this.open = open;
		}
	}

	public class MenuLoadedEvent : EventBase {
		public string menuName;
		public MenuLoadedEvent( string menuName ) {
			this.menuName = menuName;
		}
	}

	/// <summary>
	/// UnitEquippedEventData accepts any unitId when its own unitId is the enum's zero value, and
	/// otherwise requires equality.
	/// </summary>
	public class UnitEquippedEvent : GameObjectIntentEventBase {
		public UnitName unitId;
		public UnitEquippedEvent( UnitName unitId ) {
			this.unitId = unitId;
		}
	}

	/// <summary>
	/// Reads modButton.gameObject, so a null modButton throws here; only the button's GameObject is
	/// kept, not the ModButton itself, and the two mod events below do the same.
	/// </summary>
	public class ModUpgradeAvailableEvent : GameObjectIntentEventBase {
		
		public ModUpgradeAvailableEvent( ModButton modButton ) {
			this.gameObjectIntent = modButton.gameObject;
		}
	}

	public class ModUnlockAvailableEvent : GameObjectIntentEventBase {

		public ModUnlockAvailableEvent( ModButton modButton ) {
			this.gameObjectIntent = modButton.gameObject;
		}
	}

	public class ModUnlockedEvent : GameObjectIntentEventBase {

		public ModUnlockedEvent( ModButton modButton ) {
			this.gameObjectIntent = modButton.gameObject;
		}
	}

	/// <summary>
	/// Stores level and ability as given; HeroModUpgradedEventData always compares ability but
	/// treats a configured level of 0 as any level.
	/// </summary>
	public class HeroModUpgradedEvent : GameObjectIntentEventBase {
		public int level;
		public AbilityId ability;

		public HeroModUpgradedEvent( ModButton modButton, int level, AbilityId ability ) {
			this.level = level;
			this.ability = ability;
			this.gameObjectIntent = modButton.gameObject;
		}
	}

	public class StartupCompleteEvent : EventBase {
		public StartupCompleteEvent() {
		}
	}

	public class UpgradeAvailableEvent : EventBase {
		public UpgradeAvailableEvent() {
		}
	}

	public class TutorialStepEvent : EventBase {
		public TutorialStepEvent() {
		}
	}

	public class RoundPlayingEvent : EventBase {
		public RoundPlayingEvent() {
		}
	}

	public class SuddenDeathStartedEvent : EventBase {
		public SuddenDeathStartedEvent() {
		}
	}

	public class PlayerEntranceEvent : EventBase {
		public PlayerEntranceEvent() {
		}
	}

	public class RoundEndingEvent : EventBase {
		public RoundEndingEvent() {
		}
	}

	public class FinalWaveStartedEvent : EventBase {
		public FinalWaveStartedEvent() {
		}
	}

	public class SpecialAttackUsedEvent : EventBase {
		public SpecialAttackUsedEvent() {
		}
	}

	public class ButtonClickedEvent : EventBase {
		public string buttonName;
		public ButtonClickedEvent( string buttonName ) {
			this.buttonName = buttonName;
		}
	}

	public class ArenaResultsEvent : EventBase {
		public bool show;
		public ArenaResultsEvent( bool show ) {
			this.show = show;
		}
	}

	public class AvatarUpdateEvent : EventBase {
		public bool updated;
		public AvatarUpdateEvent( bool updated ) {
			this.updated = updated;
		}
	}

	public class PlayerLeveledUpEvent : EventBase {
		public int level;
		public PlayerLeveledUpEvent( int level ) {
			this.level = level;
		}
	}

	public class RoundPauseEvent : EventBase {
		public bool paused;
		public RoundPauseEvent( bool paused ) {
			this.paused = paused;
		}
	}

	/// <summary>
	/// energy is stored as given, with no range check.
	/// </summary>
	public class EnergyAtEvent : EventBase {
		public int energy;
		public EnergyAtEvent( int energy ) {
			this.energy = energy;
		}
	}

	/// <summary>
	/// MissionCompleteEvent, GameLoopStartedEvent and RoundStartingEvent each hold only a
	/// MissionStatic, so listeners tell them apart by type alone.
	/// </summary>
	public class MissionCompleteEvent : EventBase {
		public MissionStatic mission;
		public MissionCompleteEvent( MissionStatic mission ) {
			this.mission = mission;
		}
	}

	public class GameLoopStartedEvent : EventBase {
		public MissionStatic mission;
		public GameLoopStartedEvent( MissionStatic mission ) {
			this.mission = mission;
		}
	}

	public class RoundStartingEvent : EventBase {
		public MissionStatic mission;
		public RoundStartingEvent( MissionStatic mission ) {
			this.mission = mission;
		}
	}

	/// <summary>
	/// The started and completed tutorial events carry the same TutorialData field and differ only
	/// in type.
	/// </summary>
	public class TutorialStartedEvent : EventBase {
		public Tutorial.TutorialData tutorial;
		public TutorialStartedEvent( Tutorial.TutorialData tutorial ) {
			this.tutorial = tutorial;
		}
	}

	public class TutorialCompletedEvent : EventBase {
		public Tutorial.TutorialData tutorial;
		public TutorialCompletedEvent( Tutorial.TutorialData tutorial ) {
			this.tutorial = tutorial;
		}
	}

	/// <summary>
	/// The picked-up, cancel and played card events each carry one AbilityId and differ only in
	/// type.
	/// </summary>
	public class CardPickedUpEvent : EventBase {
		public AbilityId abilityId;
		public CardPickedUpEvent( AbilityId abilityId ) {
			this.abilityId = abilityId;
		}
	}

	public class CardCancelEvent : EventBase {
		public AbilityId abilityId;
		public CardCancelEvent( AbilityId abilityId ) {
			this.abilityId = abilityId;
		}
	}

	public class CardPlayedEvent : EventBase {
		public AbilityId abilityId;
		public CardPlayedEvent( AbilityId abilityId ) {
			this.abilityId = abilityId;
		}
	}

	/// <summary>
	/// The spawned and killed unit events each carry one UnitName and differ only in type.
	/// </summary>
	public class UnitSpawnedEvent : EventBase {
		public UnitName unitId;
		public UnitSpawnedEvent( UnitName unitId ) {
			this.unitId = unitId;
		}
	}

	public class UnitKilledEvent : EventBase {
		public UnitName unitId;
		public UnitKilledEvent( UnitName unitId ) {
			this.unitId = unitId;
		}
	}

	/// <summary>
	/// The button GameObject passed in becomes gameObjectIntent; no other data is stored.
	/// </summary>
	public class SpecialAttackAvailableEvent : GameObjectIntentEventBase {
		public SpecialAttackAvailableEvent( UnityEngine.GameObject button ) {
			gameObjectIntent = button;
		}
	}

	/// <summary>
	/// whiteList is kept as the same List instance the sender passed, so later changes to that list
	/// are visible to any listener holding the event; the constructor does not reject null.
	/// </summary>
	public class CardsDisableEvent : EventBase {
		public bool cardsDisabled;
		public System.Collections.Generic.List<AbilityId> whiteList;

		public CardsDisableEvent( bool cardsDisabled, System.Collections.Generic.List<AbilityId> whiteList ) {
			this.cardsDisabled = cardsDisabled;
			this.whiteList = whiteList;
		}
	}

	/// <summary>
	/// One event type reports several phases of a menu change: Event names the phase and Menu holds
	/// the MenuState involved.
	/// </summary>
	public class MenuChangedEvent : EventBase {
		public enum EventType {
			STARTED,
			INITIALIZED,
			TRANSITION_BEGIN,
			TRANSITION_END
		}

		public MenuState Menu;
		public EventType Event;

		public MenuChangedEvent( MenuState menu, EventType eventType ) {
			Menu = menu;
			Event = eventType;
		}
	}
}
