/*
 * Defines tutorial triggers: each subclass overrides TutorialEventData.HandleEvent to answer
 * whether a raised EventBase is the event a tutorial waits for. The test first requires the
 * event's exact runtime type, checked with GetType().Equals(typeof(...)), so subclasses of the
 * expected event never match. Matchers that have fields then compare them with the event's fields,
 * and a few treat a zero or NONE value as matching anything. Because && short-circuits, each
 * as-cast runs only after the type test has passed, so the cast never yields null.
 */
using DalleNia.Tutorial;
using DalleNia.UI;
using DalleNia.UI.Menus;
using UnityEngine;

namespace DalleNia.Events {

    public class SceneLoadedEventData : TutorialEventData {
        public string sceneName;

        #region implemented abstract members of TutorialEventData

        /// <summary>
        /// Example: a sceneName of "Battle" matches an event carrying "Battle" but not "battle",
        /// since string.Equals is ordinal and case-sensitive; a null sceneName on the event throws,
        /// while a null sceneName here simply never matches.
        /// </summary>
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(SceneLoadedEvent) ) && ( e as SceneLoadedEvent ).sceneName.Equals( sceneName );
        }

        #endregion
    }

    public class PopupOpenedEventData : TutorialEventData {
        public string popupTypeName;

        #region implemented abstract members of TutorialEventData

        /// <summary>
        /// Uses the same pattern as the scene matcher: an exact type test, then an ordinal,
        /// case-sensitive comparison of popupTypeName.
        /// </summary>
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(PopupOpenedEvent) ) && ( e as PopupOpenedEvent ).popupTypeName.Equals( popupTypeName );
        }

        #endregion
    }

    public class DialogOpenedEventData : TutorialEventData {
        public string dialogTypeName;

        #region implemented abstract members of TutorialEventData

        /// <summary>
        /// Matches dialogTypeName in the same exact, case-sensitive way.
        /// </summary>
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(DialogOpenedEvent) ) && ( e as DialogOpenedEvent ).dialogTypeName.Equals( dialogTypeName );
        }

        #endregion
    }

    public class TargetTouchBlockerDownEventData : TutorialEventData {

        #region implemented abstract members of TutorialEventData

        /// <summary>
        /// Type-only matchers like this one accept every TargetTouchBlockerDownEvent, because the
        /// event has no fields to compare.
        /// </summary>
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(TargetTouchBlockerDownEvent) );
        }

        #endregion
    }

    public class TargetTouchedEventData : TutorialEventData {

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(TargetTouchedEvent) );
        }

        #endregion
    }

    public class TargetTouchBlockerUpEventData : TutorialEventData {

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(TargetTouchBlockerUpEvent) );
        }

        #endregion
    }

    public class MenuModeEventData : TutorialEventData {

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(MenuModeEvent) );
        }

        #endregion
    }

    public class CharacterSelectedEventData : TutorialEventData {
        public UnitName characterName;

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            // UnitName.NONE in characterName accepts any selected character, and since ||
            // short-circuits, the event is not cast in that case. Example: NONE matches every
            // CharacterSelectedEvent, while a specific name matches only events carrying that
            // name.
            return e.GetType().Equals( typeof(CharacterSelectedEvent) ) && ( characterName.Equals( UnitName.NONE ) || ( e as CharacterSelectedEvent ).characterName.Equals( characterName ) );
        }

        #endregion
    }

    public class CharacterDeselectedEventData : TutorialEventData {
        public UnitName characterName;

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            // Mirrors CharacterSelectedEventData for deselection, with the same NONE wildcard.
            return e.GetType().Equals( typeof(CharacterDeselectedEvent) ) && ( characterName.Equals( UnitName.NONE ) || ( e as CharacterDeselectedEvent ).characterName.Equals( characterName ) );
        }

        #endregion
    }

    public class PointerUpEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(PointerUpEvent) );
        }
        #endregion
    }

    public class NewDayEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(UpgradeAvailableEvent) );
        }
        #endregion
    }

    public class GameObjectHightlightUpEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(GameObjectHightlightUpEvent) );
        }
        #endregion
    }

    public class GameObjectHightlightDownEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(GameObjectHightlightDownEvent) );
        }
        #endregion
    }

    public class LootMenuSummaryEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(LootMenuSummaryEvent) );
        }
        #endregion
    }	

    public class MissionChainMenuStateEventData : TutorialEventData {
        public MissionChainMenu.MenuState menuState;
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // Only menuState is compared; the menu GameObject the event carries in
            // gameObjectIntent is ignored, so any menu reaching that state matches.
            return e.GetType().Equals( typeof(MissionChainMenuStateEvent) ) && ( e as MissionChainMenuStateEvent ).menuState.Equals( menuState );
        }
        #endregion
    }

    public class LoadingScreenDoorEventData : TutorialEventData {
        public bool open;

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            // open must equal the event's flag: with open true only door-opening events match, and
            // with false only door-closing ones.
            return e.GetType().Equals( typeof(LoadingScreenDoorEvent) ) && ( e as LoadingScreenDoorEvent ).open.Equals( open );
        }

        #endregion
    }

    public class UnitEquippedEventData : TutorialEventData {
        public UnitName unitId;

        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // unitId == 0 compares the enum with its zero value, which acts as any unit; otherwise
            // the event's unitId must be equal. Example: unitId 0 matches every UnitEquippedEvent.
            return e.GetType().Equals( typeof(UnitEquippedEvent) ) && ( unitId == 0 || ( e as UnitEquippedEvent ).unitId.Equals( unitId ) );
        }
        #endregion
    }

    public class MenuLoadedEventData : TutorialEventData {
        public string menuName;

        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // menuName is compared with string.Equals, exact and case-sensitive, against the
            // event's menuName, which must be non-null for the call to succeed.
            return e.GetType().Equals( typeof(MenuLoadedEvent) ) && ( e as MenuLoadedEvent).menuName.Equals( menuName );
        }
        #endregion
    }

    public class ModUpgradeAvailableEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // The mod-button matchers check only the type; the button GameObject stored in the
            // event's gameObjectIntent is not compared, so the event from any button matches.
            return e.GetType().Equals( typeof(ModUpgradeAvailableEvent) );
        }
        #endregion
    }

    public class ModUnlockAvailableEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(ModUnlockAvailableEvent) );
        }
        #endregion
    }

    public class ModUnlockedEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(ModUnlockedEvent) );
        }
        #endregion
    }

    public class HeroModUpgradedEventData : TutorialEventData {
        public int level;
        public AbilityId ability;

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            // A level of 0 accepts any level, while ability must always be equal. Example: level 0
            // with ability A matches A at level 2 or 5, but level 3 with ability A matches only A
            // at level 3.
            return e.GetType().Equals( typeof(HeroModUpgradedEvent) ) && (level.Equals(0) || ( e as HeroModUpgradedEvent ).level.Equals(level)) && ( e as HeroModUpgradedEvent ).ability.Equals(ability);
        }

        #endregion
    }

    public class DialogCloseEventData : TutorialEventData {
        public string dialogTypeName;

        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // The close matchers use the same exact, case-sensitive name test as their opened
            // counterparts.
            return e.GetType().Equals( typeof(DialogCloseEvent) ) && ( e as DialogCloseEvent ).dialogTypeName.Equals( dialogTypeName );
        }
        #endregion
    }

    public class PopupCloseEventData : TutorialEventData {
        public string popupTypeName;
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(PopupCloseEvent) ) && ( e as PopupCloseEvent ).popupTypeName.Equals( popupTypeName );
        }
        #endregion
    }

    public class PointerClearedEventData : TutorialEventData {
        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            // Matches on type alone, since PointerClearedEvent carries no fields.
            return e.GetType().Equals( typeof(PointerClearedEvent) );
        }
        #endregion
    }

    public class CloseInboxEventData : TutorialEventData {
        public bool show;

        #region implemented abstract members of TutorialEventData
        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(CloseInboxEvent) );
        }
        #endregion
    }

    public class CurrentTeamShowEventData : TutorialEventData {
        public string buttonName;

        #region implemented abstract members of TutorialEventData

        public override bool HandleEvent( EventBase e ) {
            return e.GetType().Equals( typeof(ButtonClickedEvent) ) && ( e as ButtonClickedEvent ).buttonName.Equals( buttonName );
        }

        #endregion
    }
}
