using DalleNia.UI;
using DalleNia.UI.Menus;

namespace DalleNia.Events {
	// A global event for target touches
	public class TargetTouchedEvent : EventBase {
		public TargetTouchedEvent() {

		}
	}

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

	public class SceneLoadedEvent : EventBase {
		public string sceneName;
		public SceneLoadedEvent( string sceneName ) {
			this.sceneName = sceneName;
		}
	}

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

	public class MissionChainMenuStateEvent : GameObjectIntentEventBase {
		public MissionChainMenu.MenuState menuState;

		public MissionChainMenuStateEvent( MissionChainMenu.MenuState menuState, UnityEngine.GameObject menu ) {
			this.menuState = menuState;
			gameObjectIntent = menu;
		}
	}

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

	public class UnitEquippedEvent : GameObjectIntentEventBase {
		public UnitName unitId;
		public UnitEquippedEvent( UnitName unitId ) {
			this.unitId = unitId;
		}
	}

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

	public class HeroModUpgradedEvent : GameObjectIntentEventBase {
		public int level;
		public AbilityId ability;

		public HeroModUpgradedEvent( ModButton modButton, int level, AbilityId ability ) {
			this.level = level;
			this.ability = ability;
			this.gameObjectIntent = modButton.gameObject;
		}
	}
}
