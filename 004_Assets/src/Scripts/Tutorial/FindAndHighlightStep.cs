/*
 * Highlights a target object for the tutorial's touch blocker, or clears all highlights. Activate
 * either clears at once or starts a coroutine on TutorialManager that searches for the target by
 * mode, trying up to ten times at 0.2-second intervals. The coroutine then hands the target to
 * TouchBlocker as a UI highlight or as an in-game highlight at a z chosen by depth. activating
 * stays true until that coroutine finishes. HandleEvent forwards temporary blocker show and hide
 * triggers and, when waiting, completes on the matching highlight up or down event.
 */
using Sirenix.OdinInspector;
using System.Collections;
using System.Linq;
using DalleNia.Events;
using DalleNia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace DalleNia.Tutorial
{
    public class FindAndHighlightStep : TutorialStep
    {
        /// <summary>
        /// Unity serializes enum fields as integer values, so inserting or reordering members
        /// changes which mode existing saved steps select; new modes go at the end.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// Resolves gameObjectName through TutorialManager.FindNestedGameObject across the
            /// scene.
            /// </summary>
            OBJECT_BY_NAME,
            CLEAR_ALL,
            /// <summary>
            /// Uses gameObjectTarget itself, or a child of it resolved from gameObjectName.
            /// </summary>
            BY_GAMEOBJECT,
            BY_IN_GAME_MOD_BUTTON,
            /// <summary>
            /// Matches gameObjectName against the sprite names of active UI Images, not against
            /// object names.
            /// </summary>
            BY_IMAGE_NAME,
            BY_MENU_MOD_BUTTON,
            BY_REWARD_BUTTON,
            BY_MISSION_BUTTON,
            BY_CHARACTER_REWARD_BUTTON,
        }

        /// <summary>
        /// UI routes to HighlightUIObject with touch settings; IN_GAME routes to
        /// HighlightGameObject with a z taken from depth.
        /// </summary>
        public enum CameraMode
        {
            UI,
            IN_GAME
        }

        /// <summary>
        /// Read only in IN_GAME camera mode, where it picks the z value passed to
        /// HighlightGameObject.
        /// </summary>
        public enum Depth
        {
            BELOW_UI,
            ABOVE_UI,
            MORE_ABOVE_UI,
        }

        [SerializeField, InfoBox("Next Time a touchblocker comes up, these game objects will be highlighted", InfoMessageType.Info)]
        public Mode mode;
        
        /// <summary>
        /// Odin resolves the ShowIf condition ModeIsNotClear by its string name, so renaming that
        /// method breaks these inspector conditions without a compile error.
        /// </summary>
        [SerializeField, ShowIf("ModeIsNotClear")]
        public CameraMode cameraMode = CameraMode.IN_GAME;
        [SerializeField, ShowIf("ModeIsNotClear"), ShowIf("CameraModeIsInGame")]
        public Depth depth = Depth.ABOVE_UI;
        /// <summary>
        /// Clears existing highlights before this step adds its own; it also runs for CLEAR_ALL,
        /// which then clears a second time.
        /// </summary>
        [SerializeField, ShowIf("ModeIsNotClear")]
        public bool clearBefore;
        [SerializeField, ShowIf("ModeIsNotClear")]
        public bool touchMode;

        [SerializeField, ShowIf("ModeIsNotClear"), HideIf("CameraModeIsInGame")]
        public bool disableOnClickListener;

        [SerializeField, ShowIf("ModeIsNotClear"), HideIf("CameraModeIsInGame")]
        public bool disableOnClickRemoval;

        /// <summary>
        /// Tested against every incoming event in HandleEvent; a match calls
        /// TouchBlocker.tempHideFade.
        /// </summary>
        [SerializeField, ShowIf("ModeIsNotClear")]
        public TutorialEventData tempHideBlockerEvent;
        /// <summary>
        /// Tested against every incoming event in HandleEvent; a match calls
        /// TouchBlocker.tempShowFade.
        /// </summary>
        [SerializeField, ShowIf("ModeIsNotClear")]
        public TutorialEventData tempShowBlockerEvent;
        
        [SerializeField, ShowIf("ModeIsNotClear"), HideIf("CameraModeIsInGame")]
        public bool doNotAdjustDraggables;

        [SerializeField, ShowIf("ModeIsNotClear")]
        public bool pointTo;
        
        [SerializeField, ShowIf("PointTo")]
        public TutorialFinger.Mode pointMode;

        /// <summary>
        /// Copied into the finger data's deltaPos whatever the point mode.
        /// </summary>
        [SerializeField, ShowIf("PointModeIsDrag")]
        public Vector2 pointDragOffset = Vector2.zero;

        /// <summary>
        /// Passed to TouchBlocker with the highlight; it is separate from the 0.2-second search
        /// retry waits.
        /// </summary>
        [SerializeField, ShowIf("ModeIsNotClear")]
        public float delay;

        /// <summary>
        /// Compared as an int with card and mod button IDs, and as an AbilityId with reward ability
        /// IDs.
        /// </summary>
        [SerializeField, ShowIf("ShowMod")]
        public AbilityId modAbilityId;

        [SerializeField, ShowIf("ShowChar")]
        public UnitName unitName;

        [SerializeField, ShowIf("ModeIsByMission")]
        public MissionStatic missionStatic;

        /// <summary>
        /// Its meaning depends on mode: a scene path, a path beneath gameObjectTarget, a sprite
        /// name, or the container whose children are searched for buttons.
        /// </summary>
        [SerializeField, InfoBox("You can do nested names with > character. When combined with Mod Ability Id option, it filters this first and then Mod", InfoMessageType.Info), ShowIf("ModeIsNotClear")]
        public string gameObjectName;

        protected override void Activate()
        {
            if (clearBefore)
            {
                TouchBlocker.Instance.ClearHighlightObjects();
            }

            // CLEAR_ALL finishes at once, while every other mode leaves activating true until the
            // search coroutine ends.
            if (mode.Equals(Mode.CLEAR_ALL))
            {
                activating = false;
                TouchBlocker.Instance.ClearHighlightObjects();
            }
            else
            {
                // The coroutine runs on TutorialManager's MonoBehaviour, so it stops if that
                // object is disabled or destroyed.
                TutorialManager.Instance.StartCoroutine(activate_async());
            }
        }

        bool CameraModeIsUI()
        {
            return cameraMode == CameraMode.UI;
        }

        bool ModeIsNotClear()
        {
            return mode != Mode.CLEAR_ALL;
        }

        private IEnumerator activate_async()
        {
            // Delays the first search by one frame.
            yield return null;
            GameObject go = null;
            // A miss waits 0.2 seconds before the next try, so a target that never appears holds
            // the step about 2 seconds (10 × 0.2) before the loop gives up.
            int retries = 10;

            // The loop stops as soon as a case leaves go non-null, without using up a retry.
            while (go == null &&  retries > 0)
            {
                switch (mode)
                {
                    case Mode.OBJECT_BY_NAME:
                        {
                            go = TutorialManager.FindNestedGameObject(gameObjectName);
                            break;
                        }
                    case Mode.BY_GAMEOBJECT:
                        {
                            // A null gameObjectTarget leaves go null, so the attempt counts as a
                            // miss.
                            if (gameObjectTarget != null)
                            {
                                // An empty name highlights the target itself; otherwise the name
                                // is resolved beneath it.
                                if (string.IsNullOrEmpty(gameObjectName))
                                {
                                    go = gameObjectTarget;
                                }
                                else
                                {
                                    go = TutorialManager.FindNestedGameObject(gameObjectName, gameObjectTarget);
                                }
                            }
                            break;
                        }
                    case Mode.BY_IMAGE_NAME:
                        {
                            // FindObjectsOfTypeAll also returns inactive objects and assets, so
                            // the activeInHierarchy filter limits matches to active scene Images;
                            // the first match wins.
                            var image = Resources.FindObjectsOfTypeAll<Image>()
                                .Where(obj => obj.gameObject.activeInHierarchy && obj.sprite != null && obj.sprite.name == gameObjectName)
                                .FirstOrDefault();
                            go = image != null ? image.gameObject : null;
                            break;
                        }
                    case Mode.BY_IN_GAME_MOD_BUTTON:
                        {
                            Card[] cards;
                            
                            // A non-empty gameObjectName limits the card search to that object's
                            // children, and an empty one searches every active Card; the mod,
                            // reward and mission cases below scope their searches the same way.
                            if(!string.IsNullOrEmpty(gameObjectName))
                            {
                                go = TutorialManager.FindNestedGameObject(gameObjectName);
                                // A missing container ends the case with go null, and the attempt
                                // is retried.
                                if (go == null) break;
                                cards = go.GetComponentsInChildren<Card>();
                            }
                            else
                            {
                                // FindObjectsOfType returns only active objects, unlike the
                                // FindObjectsOfTypeAll used for images.
                                cards = GameObject.FindObjectsOfType<Card>();
                            }

                            foreach(var card in cards)
                            {
                                // GameData.ID is compared with the ability cast to int; the first
                                // matching card wins, and this break leaves only the foreach.
                                if(card.GameData.ID.Equals((int)modAbilityId))
                                {
                                    go = card.gameObject;
                                    break;
                                }
                            }
                            break;
                        }

                    case Mode.BY_MENU_MOD_BUTTON:
                        {
                            UI.Menus.ModButton[] mods;

                            if (!string.IsNullOrEmpty(gameObjectName))
                            {
                                go = TutorialManager.FindNestedGameObject(gameObjectName);
                                if (go == null) break;
                                mods = go.GetComponentsInChildren<UI.Menus.ModButton>();
                                mods.Concat( go.GetComponentsInChildren<UI.Menus.ModButtonCondensed>( ) );
                            }
                            else
                            {
                                mods = GameObject.FindObjectsOfType<UI.Menus.ModButton>();
                                mods.Concat( GameObject.FindObjectsOfType<UI.Menus.ModButtonCondensed>( ) );
                            }
                            foreach(var mod in mods)
                            {
                                // Mod buttons match on GameData.ID, cast the same way as for
                                // cards.
                                if(mod.GameData.ID.Equals((int)modAbilityId))
                                {
                                    go = mod.gameObject;
                                    break;
                                }
                            }
                            break;
                        }
                    case Mode.BY_REWARD_BUTTON:
                        {
                            Reward[] rewards;
                            
                            if (!string.IsNullOrEmpty(gameObjectName))
                            {
                                go = TutorialManager.FindNestedGameObject(gameObjectName);
                                if (go == null) break;
                                rewards = go.GetComponentsInChildren<Reward>();
                            }
                            else
                            {
                                rewards = GameObject.FindObjectsOfType<Reward>();
                            }

                            foreach(var reward in rewards)
                            {
                                // Rewards compare the AbilityId enum directly, with no int cast.
                                if(reward.rewardData.gameData.abilityId.Equals(modAbilityId))
                                {
                                    go = reward.gameObject;
                                    break;
                                }
                            }

                            break;
                        }
                    case Mode.BY_CHARACTER_REWARD_BUTTON:
                        {
                            Reward[] rewards;

                            if (!string.IsNullOrEmpty(gameObjectName))
                            {
                                go = TutorialManager.FindNestedGameObject(gameObjectName);
                                if (go == null) break;
                                rewards = go.GetComponentsInChildren<Reward>();
                            }
                            else
                            {
                                rewards = GameObject.FindObjectsOfType<Reward>();
                            }

                            foreach (var reward in rewards)
                            {
                                // Character rewards match characterId against unitName instead of
                                // an ability.
                                if (reward.rewardData.gameData.characterId.Equals(unitName))
                                {
                                    go = reward.gameObject;
                                    break;
                                }
                            }

                            break;
                        }
                    case Mode.BY_MISSION_BUTTON:
                        {
                            UI.MissionButton[] buttons;
                            
                            if(!string.IsNullOrEmpty(gameObjectName))
                            {
                                go = TutorialManager.FindNestedGameObject(gameObjectName);
                                if (go == null) break;
                                buttons = go.GetComponentsInChildren<UI.MissionButton>();
                            }
                            else
                            {
                                buttons = GameObject.FindObjectsOfType<UI.MissionButton>();
                            }

                            foreach(var button in buttons)
                            {
                                // A mission button matches when its static data's game ID equals
                                // missionStatic's game ID.
                                if(button.StaticData.gameData.ID.Equals(missionStatic.gameData.ID))
                                {
                                    go = button.gameObject;
                                    break;
                                }
                            }

                            break;
                        }
                }

                // Only a miss waits and uses up a retry; a found target leaves the loop at once.
                if(go == null)
                {
                    yield return new WaitForSeconds(0.2f);
                    retries--;
                }
            }

            

            
            // The finger data is built after the search; pointMode and pointDragOffset are copied
            // even when pointTo is false.
            var fingerData = new TutorialFinger.FingerData();
            fingerData.enabled = pointTo;
            fingerData.mode = pointMode;
            fingerData.deltaPos = pointDragOffset;
            // UI mode uses the touch settings and never reads depth, while in-game mode ignores
            // the touch-setting fields.
            if(CameraModeIsUI())
            {
                // The step's disableOnClickListener feeds TouchSettings.disableTouch; the other
                // two flags keep their names.
                var settings = new AboveTouchBlockerCanvas.TouchSettings { 
                    disableTouch = disableOnClickListener, 
                    disableOnClickRemoval = disableOnClickRemoval,
                    doNotAdjustDraggables = doNotAdjustDraggables
                };

                TouchBlocker.Instance.HighlightUIObject(go, touchMode, delay, fingerData, settings);
            }
            else
            {
                // The three named depths map to the rising z values 2.9, 3.1 and 4.1; 3 is kept
                // only if depth holds a value outside the enum.
                float z = 3f;
                switch (depth)
                {
                    case Depth.BELOW_UI:
                        {
                            z = 2.9f;
                            break;
                        }
                    case Depth.ABOVE_UI:
                        {
                            z = 3.1f;
                            break;
                        }
                    case Depth.MORE_ABOVE_UI:
                        {
                            z = 4.1f;
                            break;
                        }
                }

                TouchBlocker.Instance.HighlightGameObject(go, z, touchMode, delay, fingerData);
            }
            // Cleared only after the highlight request has gone to TouchBlocker, which ends the
            // step's activation.
            activating = false;
        }

        public override bool HandleEvent(EventBase e)
        {
            // Both temporary triggers are checked on every event, whatever wait is set to, and
            // independently of each other; if one event matches both, the show runs before the
            // hide.
            if(tempShowBlockerEvent != null && tempShowBlockerEvent.HandleEvent(e))
            {
                TouchBlocker.Instance.tempShowFade();
            }

            if(tempHideBlockerEvent != null && tempHideBlockerEvent.HandleEvent(e))
            {
                TouchBlocker.Instance.tempHideFade();
            }

            // if you want to wait for this event to be closed, have wait = true
            // if not then it will just pop up and won't block the queue
            if (wait)
            {
                // With wait and no waitForEvent, highlight modes finish on
                // GameObjectHightlightUpEvent and CLEAR_ALL finishes on
                // GameObjectHightlightDownEvent, both matched by exact type; a configured
                // waitForEvent replaces both checks.
                return (waitForEvent == null &&
                            ((ModeIsNotClear() && e.GetType().Equals(typeof(GameObjectHightlightUpEvent)))
                            || (!ModeIsNotClear() && e.GetType().Equals(typeof(GameObjectHightlightDownEvent)))))
                    || (waitForEvent != null && waitForEvent.HandleEvent(e));
            }

            // Without wait, every event is accepted.
            return true;
        }
    }
}
