/*
 * Runs a full-screen touch blocker with a fading overlay and tutorial highlights. Callers hold the
 * blocker up with named codes through TouchScreen, and it stays visible while any code is held.
 * After the fade delay, delayTouchUpEnabled arms taps and the back button so that
 * touchBlockerPressed can run the registered callback. Highlighting either lifts a UI object above
 * the blocker with an AboveTouchBlockerCanvas, or moves a scene object onto a mask layer that a
 * second camera draws over the scene camera; original layers are remembered so
 * ClearHighlightObjects can restore them. init must run first, since it creates the highlight
 * collections and resolves the mask layer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using DalleNia;
using DalleNia.Events;
using DalleNia.UI;
using UnityCommon.Singleton;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TouchBlocker : SingletonBehaviour<TouchBlocker>
{
    /// <summary>
    /// Full-screen object whose active state is the visible blocker; it is shown while any code is
    /// held.
    /// </summary>
    [ShowInInspector, SerializeField] private GameObject touchScreen;
    [ShowInInspector, SerializeField] private Image fade;
    [SerializeField, ShowInInspector]
    private Camera gameCamera;
    private Camera followCamera;
    /// <summary>
    /// Codes currently holding the blocker up; IsActive and the delayed arming steps check its
    /// count, so releasing every code cancels any pending arming.
    /// </summary>
    private List<string> touchScreenCodes = new List<string>();
    /// <summary>
    /// Highlighted UI objects, reverted and destroyed when the target is touched or highlights are
    /// cleared; null until init runs.
    /// </summary>
    private List<AboveTouchBlockerCanvas> uiAboveTouchBlockerCanvas = null;

    /// <summary>
    /// True while a UI highlight waits for its TargetTouchedEvent; taps on the blocker are ignored
    /// meanwhile.
    /// </summary>
    private bool uiTouchMode;
    /// <summary>
    /// Original layer of each object moved onto the mask layer, recorded only on the first move so
    /// a repeated highlight cannot store the mask layer as the original; its keys also decide which
    /// buttons receive forwarded clicks.
    /// </summary>
    private Dictionary<GameObject, int> gameObjectsOriginalLayers = null;
    private int layerID;
    /// <summary>
    /// True while taps on the blocker are forwarded to buttons on highlighted scene objects.
    /// </summary>
    private bool inGameTouchMode;

    public enum CameraMode
    {
        MISSION,
        UI,
        POPUP
    }

    private Canvas mainCanvas;

    public delegate bool OnTouchBlockerPressedCallback();
    /// <summary>
    /// Callback chained in delayTouchUpEnabled and cleared when the last code is released or when
    /// it returns true.
    /// </summary>
    private OnTouchBlockerPressedCallback onTouchBlockerPressed;
    
    [SerializeField, ShowInInspector] private PrefabRef tutorialFingerPrefab;

    /// <summary>
    /// Fingers spawned by pointToObject, destroyed together by clearFingers.
    /// </summary>
    private List<TutorialFinger> fingies = new List<TutorialFinger>();

    /// <summary>
    /// Set once the fade delay has passed; only then do plain taps reach touchBlockerPressed.
    /// </summary>
    private bool onTouchEnabled = false;
    public bool IsActive
    {
        get { return touchScreenCodes.Count > 0; }
    }

    public bool TouchEnabled
    {
        get { return onTouchEnabled; }
    }

    /// <summary>
    /// Creates the collections the highlight coroutines add to, resolves the mask layer and
    /// subscribes to TargetTouchedEvent. The canvas is drawn by the UI camera 10 units in front of
    /// it, and the overlay camera stays off until a scene object is highlighted.
    /// </summary>
    public void init()
    {
        EventManager.Instance.Subscribe<TargetTouchedEvent>(OnUITouchedEvent);
        uiAboveTouchBlockerCanvas = new List<AboveTouchBlockerCanvas>();
        gameObjectsOriginalLayers = new Dictionary<GameObject, int>();
        layerID = LayerMask.NameToLayer("TouchBlockerMaskLayer");
        mainCanvas = GetComponent<Canvas>();
        mainCanvas.worldCamera = UICamera.Instance.Camera;
        mainCanvas.planeDistance = 10f;
        gameCamera.gameObject.SetActive(false);
    }


    /// <summary>
    /// Holds or releases the blocker under code. While codes remain, enabling with fadeInfo fades
    /// the overlay and arms taps after the delay, and releasing one of several codes only waits the
    /// same delay through FakeFade. Releasing the last code disarms at once, hides the blocker,
    /// fades (or FakeFades when enabling), and sends TargetTouchBlockerDownEvent. Without fadeInfo
    /// nothing is armed, so onTouch is not registered.
    /// </summary>
    public void TouchScreen(bool enable, string code, FadeInfo fadeInfo = null, OnTouchBlockerPressedCallback onTouch = null, float onTouchDelay = 0f)
    {
        if (enable)
        {
            touchScreenCodes.AddUnique(code);
        }
        else
        {
            touchScreenCodes.Remove(code);
        }

        if (touchScreenCodes.Count > 0)
        {
            touchScreen.SetActive(true);
            {
                if (fadeInfo != null)
                {
                    if (enable)
                    {
                        StartCoroutine(delayTouchUpEnabled(fadeInfo, onTouch, onTouchDelay));
                        DoFade(fadeInfo);
                    }
                    else
                    {
                        FakeFade(fadeInfo);
                    }
                }
            }
        }
        else
        {
            // Disarm immediately; any pending delayTouchUpEnabled then finds no codes and stops
            // without re-arming.
            onTouchBlockerPressed = null;
            if (UIManager.Exists) UIManager.BackButtonHelper.Unregister(touchBlockerPressed);
            onTouchEnabled = false;
            touchScreen.SetActive(false);
            if (fadeInfo != null)
            {
                if (!enable)
                {
                    DoFade(fadeInfo);
                }
                else
                {
                    FakeFade(fadeInfo);
                }
            }

            EventManager.Instance.Send(new TargetTouchBlockerDownEvent());
        }
    }

    /// <summary>
    /// Waits transitionTime + startDelay + onTouchDelay, then for a callback another onTouchDelay +
    /// 0.1 s before chaining it; 0.5 s, 0 s and 1 s give 1.5 s, then 1.1 s more. Each wait rechecks
    /// the codes, so a release in between aborts. Arming sets onTouchEnabled, registers
    /// touchBlockerPressed for the back button and sends TargetTouchBlockerUpEvent.
    /// </summary>
    IEnumerator delayTouchUpEnabled(FadeInfo info, OnTouchBlockerPressedCallback onTouch = null, float onTouchDelay = 0f)
    {
        yield return new WaitForSeconds(info.transitionTime + info.startDelay + onTouchDelay);
        if (touchScreenCodes.Count == 0) yield break;
        if (onTouch != null)
        {
            yield return new WaitForSeconds(onTouchDelay + 0.1f);
            if (touchScreenCodes.Count == 0) yield break;
            onTouchBlockerPressed += onTouch;
        }
		onTouchEnabled = true;
		DalleNia.UI.UIManager.BackButtonHelper.Register(touchBlockerPressed, this.gameObject);
        EventManager.Instance.Send(new TargetTouchBlockerUpEvent());
    }



    /// <summary>
    /// Fade settings: target overlay colour, tween duration and delay in seconds, ease, and a
    /// callback run when the fade, real or fake, ends.
    /// </summary>
    public class FadeInfo
    {
        public Color fadeColor;
        public float transitionTime;
        public float startDelay;
        public Ease transitionEase;
        public TweenCallback callback;

        public FadeInfo(Color fadeColor, TweenCallback callback = null, float startDelay = 0f, float transitionTime = 0.5f, Ease transitionEase = Ease.OutQuad)
        {
            this.fadeColor = fadeColor;
            this.transitionTime = transitionTime;
            this.startDelay = startDelay;
            this.transitionEase = transitionEase;
            this.callback = callback;
        }
    }

    /// <summary>
    /// In in-game touch mode, a click goes only to buttons on highlighted objects whose rect
    /// contains the pointer, tested with the overlay camera, using the object's own Button or else
    /// one in its children. If at least one button got the click, the callback runs; clicks
    /// elsewhere do nothing. Outside both modes, a click runs the callback only once armed.
    /// </summary>
    void OnPointerClick(BaseEventData eventData)
    {
        if (inGameTouchMode)
        {
            PointerEventData pointerData = eventData as PointerEventData;
            if (gameObjectsOriginalLayers != null)
            {
                // Hits are collected first and clicked after the loop, so a handler that clears
                // the highlights does not change the dictionary while it is being enumerated.
                List<Button> sendToGameEvents = new List<Button>();
                foreach (KeyValuePair<GameObject, int> kvp in gameObjectsOriginalLayers)
                {
                    RectTransform keyRect = kvp.Key.GetComponent<RectTransform>();
                    if (keyRect != null && RectTransformUtility.RectangleContainsScreenPoint(keyRect, pointerData.position, gameCamera))
                    {
                        Button button = kvp.Key.GetComponent<Button>();
                        if (button == null)
                        {
                            button = kvp.Key.GetComponentInChildren<Button>();
                        }

                        if (button != null)
                        {
                            sendToGameEvents.Add(button);
                        }
                    }
                }

                if (sendToGameEvents.Count > 0)
                {
                    //send all the game events to the buttons underneath
                    foreach (Button b in sendToGameEvents)
                    {
                        b.OnPointerClick(pointerData);
                    }

                    touchBlockerPressed();
                }
            }
        }
        else if (!uiTouchMode)
        {
            if(onTouchEnabled)
                touchBlockerPressed();
        }
    }

    /// <summary>
    /// During UI touch mode, releases the "target" code with a 0.5 s fade to transparent, then
    /// reverts every highlighted canvas with true and forgets them.
    /// </summary>
    void OnUITouchedEvent(TargetTouchedEvent e)
    {
        if (uiTouchMode)
        {
            TouchScreen(false, "target", new FadeInfo(new Color(0f, 0f, 0f, 0f), null, 0f, 0.5f, Ease.OutQuad), null, 0f);
            foreach (AboveTouchBlockerCanvas t in uiAboveTouchBlockerCanvas)
            {
                if (t != null)
                {
                    t.revertAndDestroy(true);
                }
            }
            uiAboveTouchBlockerCanvas.Clear();
        }
    }

    /// <summary>
    /// Disarms only when the callback returns true; false keeps the blocker armed for another try.
    /// With several chained callbacks each runs, but only the last return value counts, as with any
    /// multicast delegate.
    /// </summary>
    private void touchBlockerPressed()
    {
        if (onTouchBlockerPressed != null && onTouchBlockerPressed())
        {
            if (UIManager.Exists)
            {
                DalleNia.UI.UIManager.BackButtonHelper.Unregister(touchBlockerPressed);
            }
            onTouchBlockerPressed = null;
            onTouchEnabled = false;
            inGameTouchMode = false;
        }
    }

    /// <summary>
    /// Tweens the overlay image colour with DOTween; a zero transitionTime makes the change
    /// immediate.
    /// </summary>
    private void DoFade(FadeInfo info)
    {
        fade.DOColor(info.fadeColor, info.transitionTime)
            .SetEase(info.transitionEase).SetDelay(info.startDelay).OnComplete(info.callback);
    }

    /// <summary>
    /// Keeps a fade's timing without changing colour: waits the fade delay, which also re-arms taps
    /// if codes remain, then runs the callback.
    /// </summary>
    private void FakeFade(FadeInfo info)
    {
        StartCoroutine(FakeFadeCo(info));
    }

    /// <summary>
    /// Instantly clears the overlay to transparent; tempShowFade sets it to black at 0.6 alpha.
    /// </summary>
    public void tempHideFade()
    {
        DoFade(new FadeInfo(new Color(0f, 0f, 0f, 0f), null, 0f, 0f));
    }

    public void tempShowFade()
    {
        DoFade(new FadeInfo(new Color(0f, 0f, 0f, 0.6f), null, 0f, 0f));
    }

    /// <summary>
    /// Yielding the nested coroutine runs it to its end first; the callback runs even if every code
    /// was released meanwhile.
    /// </summary>
    private IEnumerator FakeFadeCo(FadeInfo info)
    {
        yield return delayTouchUpEnabled(info);
        if (info != null)
        {
            info.callback?.Invoke();
        }
    }

    /// <summary>
    /// Undoes every highlight: UI canvases are reverted with false, scene objects get their
    /// recorded layers back, the overlay camera switches off and stops following, both touch modes
    /// end and fingers are removed.
    /// </summary>
    public void ClearHighlightObjects()
    {
        if (uiAboveTouchBlockerCanvas != null)
        {
            foreach (AboveTouchBlockerCanvas t in uiAboveTouchBlockerCanvas)
            {
                t?.revertAndDestroy(false);
            }
            uiAboveTouchBlockerCanvas.Clear();
        }
        uiTouchMode = false;

        if (gameObjectsOriginalLayers != null)
        {
            foreach (KeyValuePair<GameObject, int> kvp in gameObjectsOriginalLayers)
            {
                setGameObjectLayer(kvp.Key, kvp.Value);
            }
            gameObjectsOriginalLayers.Clear();
        }

        gameCamera?.gameObject.SetActive(false);
        followCamera = null;
        inGameTouchMode = false;

        clearFingers();
        EventManager.Instance.Send(new GameObjectHightlightDownEvent());
    }

    /// <summary>
    /// Highlights a UI object after delay seconds by adding an AboveTouchBlockerCanvas set up with
    /// touchSetting; touchMode enables UI touch mode even if the object was destroyed during the
    /// wait.
    /// </summary>
    public void HighlightUIObject(GameObject gameObject, bool touchMode, float delay, TutorialFinger.FingerData fingerData, AboveTouchBlockerCanvas.TouchSettings touchSetting)
    {
        StartCoroutine(HighlightUIObjectCo(gameObject, touchMode, delay, fingerData, touchSetting));
    }

    IEnumerator HighlightUIObjectCo(GameObject gameObject, bool touchMode, float delay, TutorialFinger.FingerData fingerData, AboveTouchBlockerCanvas.TouchSettings touchSetting)
    {
        yield return new WaitForSeconds(delay);

        if (gameObject != null)
        {
            AboveTouchBlockerCanvas item = gameObject.AddComponent<AboveTouchBlockerCanvas>();
            item.Init(touchSetting);
            
            uiAboveTouchBlockerCanvas.Add(item);
            if (fingerData.enabled)
            {
                pointToObject(gameObject, fingerData);
            }
        }

        uiTouchMode = touchMode;
        
        EventManager.Instance.Send(new GameObjectHightlightUpEvent());
    }

    /// <summary>
    /// Sets the layer on go and each descendant RectTransform, inactive ones included; non-UI
    /// children keep their layer.
    /// </summary>
    void setUILayer(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (RectTransform trans in go.GetComponentsInChildren<RectTransform>(true))
        {
            trans.gameObject.layer = layer;
        }
    }

    /// <summary>
    /// Highlights a scene object after delay seconds by drawing it with the overlay camera at the
    /// given depth.
    /// </summary>
    public void HighlightGameObject(GameObject gameObject, float depth, bool touchMode, float delay, TutorialFinger.FingerData fingerData)
    {
        StartCoroutine(HighlightGameObjectCo(gameObject, depth, touchMode, delay, fingerData));
    }
    
    IEnumerator HighlightGameObjectCo(GameObject gameObject, float depth, bool touchMode, float delay, TutorialFinger.FingerData fingerData)
    {
        yield return new WaitForSeconds(delay);
        
        // The scene camera is found by name, preferring CharacterCamera over Main Camera.
        GameObject go = GameObject.Find("CharacterCamera");

        if (go == null)
        {
            go = GameObject.Find("Main Camera");
        }

        Camera tCamera = go.GetComponent<Camera>();
        // The scene camera stops drawing the mask layer, while the overlay camera copies its
        // settings, clears only depth and draws that layer alone, so highlighted objects appear
        // over the rendered scene; for layerID 8 the mask bit is 1 << 8 = 256.
        tCamera.cullingMask &= ~(1 << layerID);
        followCamera = tCamera;
        gameCamera.CopyFrom(tCamera);
        gameCamera.clearFlags = CameraClearFlags.Depth;
        gameCamera.cullingMask = 1 << layerID;
        gameCamera.depth = depth;
        gameCamera.gameObject.SetActive(true);
        
        if (gameObject != null)
        {
            // For a UI object, its own or nearest parent canvas also moves to the mask layer; only
            // the canvas object itself changes, its layer recorded once.
            if (gameObject.GetComponent<RectTransform>() != null)
            {
                Canvas canvas = gameObject.GetComponent<Canvas>();
                if (canvas == null)
                {
                    canvas = gameObject.GetComponentInParent<Canvas>();
                }

                if (canvas != null)
                {
                    if (!gameObjectsOriginalLayers.ContainsKey(canvas.gameObject))
                    {
                        gameObjectsOriginalLayers.Add(canvas.gameObject, canvas.gameObject.layer);
                    }
                    canvas.gameObject.layer = layerID;
                }
            }

            if (!gameObjectsOriginalLayers.ContainsKey(gameObject))
            {
                gameObjectsOriginalLayers.Add(gameObject, gameObject.layer);
            }
            // Every descendant Transform moves too, inactive ones included, so the whole hierarchy
            // renders through the overlay camera.
            setGameObjectLayer(gameObject, layerID);
            if (fingerData.enabled)
            {
                pointToObject(gameObject, fingerData);
            }
        }
        
        inGameTouchMode = touchMode;
        
        EventManager.Instance.Send(new GameObjectHightlightUpEvent());
    }

    /// <summary>
    /// Copies the followed camera's field of view after other updates so zooms stay aligned; other
    /// settings come only from the one-time CopyFrom.
    /// </summary>
    void LateUpdate()
    {
        if (followCamera != null)
        {
            if (gameCamera.fieldOfView != followCamera.fieldOfView)
            {
                gameCamera.fieldOfView = followCamera.fieldOfView;
            }
        }
    }

    void setGameObjectLayer(GameObject go, int layer)
    {
        go.layer = layer;
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layer;
        }
    }
    
    /// <summary>
    /// Loads the finger prefab asynchronously and spawns it on the tutorial canvas at the object's
    /// position. For POINT the start shifts by half the rect's world size: a 200 x 100 rect at
    /// lossy scale 0.01 shifts by (1, 0.5). Objects without a RectTransform get no offset.
    /// PointerUpEvent is sent even if the prefab has no TutorialFinger.
    /// </summary>
    public void pointToObject(GameObject gameObject, TutorialFinger.FingerData fingerData)
    {
        DalleNiaCaching.tutorialObjects.Get(tutorialFingerPrefab)
            .Then(prefab =>
            {
                var finger = Instantiate(prefab, UIManager.Instance.tutorialCanvas.transform, false)
                    .GetComponent<TutorialFinger>();
                if (finger != null)
                {
                    fingies.Add(finger);
				    RectTransform rTrans = (gameObject.transform as RectTransform);
                    Vector3 worldRect = rTrans != null ? (Vector3)Vector2.Scale(rTrans.rect.size, rTrans.lossyScale) : Vector3.zero;
                    Vector3 startPos = gameObject.transform.position;

                    switch (fingerData.mode)
                    {
                        case TutorialFinger.Mode.TAP:
                            break;
                        case TutorialFinger.Mode.DRAG_UP:
                            break;
                        case TutorialFinger.Mode.POINT:
                            startPos += worldRect / 2f;
                            break;
                    }

                    // startPos is a Vector2, so the world z is dropped here.
                    fingerData.startPos = startPos;
					
                    finger.StartTouch(fingerData);
                }

                EventManager.Instance.Send(new PointerUpEvent());
            }).Done();
    }

    /// <summary>
    /// Destroys every spawned finger and then sends PointerClearedEvent.
    /// </summary>
    public void clearFingers()
    {
        foreach (TutorialFinger f in fingies)
        {
            Destroy(f.gameObject);
        }
        fingies.Clear();
        EventManager.Instance.Send(new PointerClearedEvent());
    }
}
