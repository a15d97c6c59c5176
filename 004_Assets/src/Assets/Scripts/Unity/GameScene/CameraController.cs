/*
 * Drives the gameplay camera. Each frame it eases the camera's local z toward the followed unit's
 * start position minus an offset, and layers a timed screen shake on top. It can also fade level
 * renderers and lerp the field of view toward a target while zooming out. SetState switches
 * between named camera stages: it toggles the UI layer in the culling mask, sizes the target field
 * of view to the screen's aspect ratio, and starts a fade overlay. Prop removal runs as a
 * coroutine that slides tagged objects along x until none lies below 25.
 */
using UnityEngine;
using System.Collections;
using DalleNia;
using System.Collections.Generic;
using common;
using FixMath.NET;
using DalleNia.Shared;
using DalleNia.State;

public class CameraController : MonoBehaviour {
	[SerializeField]
	private float minFieldOfView = 5.4f;
	[SerializeField]
	private float maxFieldOfView = 8.4f;
	[SerializeField]
	private Transform[] cameraTransforms;
	[SerializeField]
	private Transform defaultTransform;
	[SerializeField]
	public Transform target;
	[SerializeField]
	private float targetFOV = 29f;
	[SerializeField]
	private Dictionary<int, GameObject> targetTransforms = new Dictionary<int, GameObject>();
	
	[HideInInspector]
	public float offset;
	public GameUnit unit;

	private int defaultCullingMask;

	public enum CameraPositions {
	 	ENTRANCE,
	 	DEFAULT_GAMEPLAY,
	 	ZOOM_OUT,
	 	ZOOM_IN,
	 	FADE_OUT
	}

	public GameObject Target {
		get; 
		private set;
	}

	public bool ZoomOut {
		get;
		private set;
	}

	private Camera myCamera;
	private Animator animator;
	private bool fadeLevel;

	public CameraPositions curCamPos;

	void Start() {
		myCamera = GetComponent<Camera>();
		// The original mask is kept so ZOOM_OUT can restore it; the UI layer stays hidden until
		// DEFAULT_GAMEPLAY adds it back.
		defaultCullingMask = myCamera.cullingMask;
		myCamera.cullingMask &= ~(1 << LayerMask.NameToLayer("UI"));
		animator = GetComponent<Animator>();
	}

	private Vector3 velocity = Vector3.zero;
	private const float MAX_DISTANCE = 11f;

	Quaternion targetRotation;
	Vector3 targetPosition;

	float shakeTimeTotal;
	float shakeTimeDelay;
	float shakeTime;
	float shakeAngle;
	float shakeAmount;
	float shakeAmountMax = 0.5f;
	Quaternion orgRot;
	Vector3 orgPos;

	/// <summary>
	/// Records the pose to return to when the shake ends. LateUpdate counts down the delay and then
	/// the duration in unscaled time, so the shake keeps running when the time scale is zero.
	/// </summary>
	public void StartScreenShake(float duration, float intensity = 0.7f, float delay = 0) {
		orgRot = transform.rotation;
		orgPos = transform.localPosition;
		shakeTimeDelay = delay;
		shakeTimeTotal = duration;
		shakeTime = duration;
		shakeAmount = 0;
		shakeAmountMax = intensity;
		shakeAngle = 0; 
	}

	void LateUpdate() {

		// Update transform
		if (target != null && GameManager_Local.Instance != null && GameManager_Local.Instance.GetCurrentGameState() != null
			) {
			Vector3 targetPos = new Vector3(transform.position.x, transform.position.y, (float)unit.startPosition.y - offset);
			transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPos, ref velocity, 3f);

			if (shakeTime > 0) {
				if (shakeTimeDelay > 0) {
					shakeTimeDelay -= Time.unscaledDeltaTime;
				} else {
					// The shake has three phases by remaining time t out of T. Near the end the
					// amount ramps down as max·t/(fadeOut·T). Near the start it ramps up as
					// max·(T−t)/(fadeIn·T). In between it holds at max while the angle advances.
					// With T = 1 s and a fade-in fraction of 0.2, t = 0.9 gives half of max.
					if ((Fix64)shakeTime < (Fix64)shakeTimeTotal * GameConstants.SCREENSHAKE_FADE_OUT) {
						shakeAmount = shakeAmountMax * (1f / (float)GameConstants.SCREENSHAKE_FADE_OUT * shakeTime / shakeTimeTotal);
						shakeAngle = 0;
					} else if (shakeTime > shakeTimeTotal * (1f - (float)GameConstants.SCREENSHAKE_FADE_IN)) {
						shakeAmount = shakeAmountMax * (-(1f / (float)GameConstants.SCREENSHAKE_FADE_IN) / shakeTimeTotal * (shakeTime - shakeTimeTotal));
						shakeAngle = 0;
					} else {
						shakeAmount = shakeAmountMax;
						shakeAngle = (shakeAngle + Mathf.PI * shakeAmount) % (Mathf.PI * 2);
					}

					transform.localPosition += Random.insideUnitSphere * shakeAmount;
					transform.rotation *= Quaternion.Euler(
						Mathf.Cos(shakeAngle) * shakeTime,
						Mathf.Sin(shakeAngle) * shakeTime,
						0
					);

					shakeTime -= Time.unscaledDeltaTime;
					if (shakeTime <= 0) {
						shakeAngle = 0;
						shakeTime = 0;
						transform.rotation = orgRot;
						transform.localPosition = orgPos;
					}
				}
			}
		}

		if (fadeLevel) {
			fadeLevel = false;
			var objs = GameObject.FindGameObjectsWithTag("Level");
			foreach(var level in objs) {
				var renderer = level.GetComponent<Renderer>();
				if (renderer != null) {
					// Reading renderer.material gives each renderer its own material instance, so
					// only that object fades. The flag stays set while any renderer still has
					// alpha above zero.
					var a = renderer.material.color.a;
					if (a > 0) {
						renderer.material.color = new Color(
							renderer.material.color.r, renderer.material.color.g, renderer.material.color.b,
							Mathf.Lerp(renderer.material.color.a, 0, 2f * Time.deltaTime)
						);
						fadeLevel = true;
					}
				}
			}
		}

		if (ZoomOut) {
			if (myCamera.fieldOfView != targetFOV) {
				this.myCamera.fieldOfView = Mathf.Lerp(this.myCamera.fieldOfView, targetFOV, Time.deltaTime / 2);
			} else {
				ZoomOut = false;
			}
		}
	}

	/// <summary>
	/// Moves the camera height and pitch by ten times the negated delta and clamps both to 24.5–40.
	/// It returns the pitch as a 0–1 fraction of that range; pitch 32.25 gives (32.25 − 24.5)/15.5
	/// = 0.5. Euler x reads in 0–360, so a pitch below zero reads near 360 and clamps to 40.
	/// </summary>
	public float SideonToTopdown(float deltaVal) {
		float yPos = transform.position.y + (-deltaVal * 10);

		float fullYPos = Mathf.Clamp (yPos, 24.5f, 40f);

		transform.position = new Vector3 (transform.position.x, fullYPos, transform.position.z);
		
		transform.Rotate(Vector3.right, -deltaVal * 10);

		float minClampX = 24.5f;
		float maxClampX = 40f;
		Vector3 rotEulerAngles = transform.localRotation.eulerAngles;
		rotEulerAngles.x = Mathf.Clamp(rotEulerAngles.x, minClampX, maxClampX);
		transform.localRotation = Quaternion.Euler(rotEulerAngles);


		return (rotEulerAngles.x - minClampX) / (maxClampX - minClampX);


	}

	public IEnumerator RemovePropsCo(string tag) {
		yield return StartCoroutine(FadeGameObjectCo(tag));
	}

	IEnumerator FadeGameObjectCo(string tag) {
		GameObject[] propObjects = GameObject.FindGameObjectsWithTag(tag);

		while (fadeProps (propObjects)) {
			yield return null;
		}
	}

	/// <summary>
	/// Eases each object's x toward 25 by a deltaTime share of the gap, and snaps to 25 when a step
	/// makes no progress; x = 5 at deltaTime 0.02 moves to 5.4. Returns true while any object is
	/// still below 25, which keeps the coroutine waiting another frame.
	/// </summary>
	bool fadeProps(GameObject[] objects) {
		bool till = false;
		foreach (GameObject propObject in objects) {
			float newX = Mathf.Lerp (propObject.transform.position.x, 25, Time.deltaTime);
			if (newX == propObject.transform.position.x && Time.deltaTime > 0) {
				newX = 25;
			}
			propObject.transform.position = new Vector3 (newX, propObject.transform.position.y, propObject.transform.position.z);
			if (propObject.transform.position.x < 25) {
				till = true;
			}
		}
		return till;
	}

	public void SetState(CameraPositions pos) {
		if(curCamPos == pos) {
			return;
		}
		curCamPos = pos;
		switch (pos) {
		case CameraPositions.DEFAULT_GAMEPLAY:
			ZoomOut = true;
			this.myCamera.cullingMask |= 1 << LayerMask.NameToLayer("UI");
			var ar = 16f/9f;
			// rat compares 16:9 with the screen's aspect. With the target at 29, a 4:3 screen
			// gives 1.778/1.333 = 1.333, a field of view of about 38.7 and a HUD scale of 1. A
			// screen wider than 16:9 gives rat below 1, which holds the field of view at 29 and
			// shrinks the HUD.
			var rat = ar / ((float)myCamera.pixelWidth/(float)myCamera.pixelHeight);
			targetFOV = Mathf.Max(targetFOV*rat, 29f);
			DalleNia.GameManager_Local.Instance.ScaleHud(Mathf.Min(rat,1));

			break;
		case CameraPositions.ENTRANCE:
			break;
		case CameraPositions.ZOOM_OUT:
			this.myCamera.cullingMask = defaultCullingMask;
			break;
		case CameraPositions.ZOOM_IN:
			break;
		case CameraPositions.FADE_OUT:
			GetComponent<FadeOverlay>().BeginFade(1);
			break;
		}
	}

	public void DisableAnimator() {
		animator.enabled = false;
	}
}
