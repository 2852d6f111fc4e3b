/*
 * Manages the split-screen game cameras and their shake. SetCameraCount takes one camera per
 * running game, gives each its own noise shaker, sizes the top banner, and tiles up to four
 * viewports into the space left beside it. ShakeCamera and ShakeCameraWithUI only set a shaker's
 * strength and duration. Update then decays that duration every frame and moves each camera away
 * from the shared rest position. Shakers flagged for UI also add to the UI camera's field of view.
 * MainCameras and shakers are parallel arrays indexed by the same id, and ClearCameras empties
 * both.
 */
using UnityEngine;
using System.Linq;
using GoogleMobileAds.Api;

internal class CameraManager : StaticField<CameraManager>
{
	/// <summary>
	/// Starts empty so Update does nothing until SetCameraCount fills it; index i drives
	/// MainCameras[i], so both arrays must keep the same length.
	/// </summary>
	ShakerAdditionalVector[] shakers = new ShakerAdditionalVector[0];
	[SerializeField]
	Camera[] MainCameras;
	public Camera UICamera;
	/// <summary>
	/// Rest field of view of the UI camera, captured once in AwakeManual; Update adds the summed UI
	/// shake to it.
	/// </summary>
	internal static float FOV;
	/// <summary>
	/// Rest local position shared by every game camera, copied from the first game's camera; shakes
	/// offset from it and idle cameras are reset to it.
	/// </summary>
	internal static Vector3 LocalPos;
	bool enableUIshake;

	internal int Count {
		get { 
			return MainCameras.Length;
		}
	}

	void Awake ()
	{
		base.Awake ();		
	}

	void AwakeManual ()
	{
		LocalPos = StaticField<GameManager>.get.GetAllGames [0].gameCamera.transform.localPosition;
		FOV = UICamera.fieldOfView;
		StaticField<EventsManager>.get.OtherEvents.OnSessionOpen += OnSessionOpen;
		GUILayer guilayer = UICamera.GetComponent<GUILayer> ();			
		if (guilayer) {
			Destroy (guilayer);
		}
	}

	void OnSessionOpen (object sender, SessionData sessionData)
	{
		// UI shake is allowed only when HiPerfomance is set at session open; ShakeCameraWithUI
		// copies this flag into the shaker.
		enableUIshake = SetupButtons.HiPerfomance;
	}

	/// <summary>
	/// Only arms the shaker and Update does the motion; delay is the remaining duration in seconds
	/// and also scales the strength, so the shake fades linearly to zero. id must be a valid camera
	/// index.
	/// </summary>
	internal void ShakeCamera (int id, float delay, float amp = 1f, float speed = 1f)
	{
		shakers [id].Wiggle_amp = amp;
		shakers [id].Wiggle_speed = speed;
		shakers [id].delay = delay;
		shakers [id].ui = false;
	}

	internal void ShakeCameraWithUI (int id, float delay, float amp = 1f, float speed = 1f)
	{
		shakers [id].Wiggle_amp = amp;
		shakers [id].Wiggle_speed = speed;
		shakers [id].delay = delay;
		shakers [id].ui = enableUIshake;
	}

	void Update ()
	{
		if (shakers.Length != 0) {
			float s = 0;
            
			for (int i = 0; i < shakers.Length; i++) {
           
				// Delay becomes exactly 0 through the Max clamp below, so a finished or idle
				// camera is held at LocalPos.
				if (shakers [i].delay == 0)
					MainCameras [i].transform.localPosition = LocalPos;
				else {
					float dd = Time.deltaTime;
					// Decremented before it scales the offset: with delay 0.3 and a 0.02 s frame,
					// this frame uses 0.28.
					shakers [i].delay = System.Math.Max (0f, shakers [i].delay - dd);
					Vector3 v = shakers [i].GetVector (dd);
					if (shakers [i].ui) {
						// Example: v.x 0.1 with 0.28 s left adds 0.1 * 25 * 0.28 = 0.7 degrees;
						// contributions from all UI-flagged shakers add up.
						s += v.x * 25 * shakers [i].delay;
					}
                
					// Noise times remaining delay times 0.1, e.g. a 0.4 component at delay 0.28
					// moves the camera 0.0112 units on that axis.
					MainCameras [i].transform.localPosition = LocalPos + v * shakers [i].delay * 0.1f;
              
				}
			}
           
			// Written every frame while cameras exist, so the FOV returns to the base value once
			// no UI shake is active; the clamp keeps it within 10 to 90.
			UICamera.fieldOfView = Mathf.Clamp (s + FOV, 10, 90);
		}
	}

	internal void ClearCameras ()
	{
		MainCameras = new Camera[0];
		shakers = new ShakerAdditionalVector[0];
	}

	internal float GetBannerSize () { return GetBannerSize (1); }

	/// <summary>
	/// Measures the banner rect's height in screen pixels through the UI camera and converts the ad
	/// height from dp to pixels (Height * dpi / 160) plus a 5 or 10 px margin. It rescales that
	/// into canvas units and then by Screen.height over RawResolution.y. Example: sizeDelta.y 100
	/// measured as 200 px, a 100 dp ad at 320 dpi with one camera gives 205 px, so 100 * 205 / 200
	/// = 102.5 before the final ratio.
	/// </summary>
	internal float GetBannerSize (int cameraCount)
	{
		AdSize ad = cameraCount == 1 ? StaticField<AdsManager>.get.TOP100_SIZE : StaticField<AdsManager>.get.TOP50_SIZE;
		Vector3 v1 = UICamera.WorldToScreenPoint (StaticField<TopBanner>.get.GAME_ERROR_BANNER.TransformPoint (Vector2.zero));
		Vector3 v2 = UICamera.WorldToScreenPoint (StaticField<TopBanner>.get.GAME_ERROR_BANNER.TransformPoint (Vector2.zero - StaticField<TopBanner>.get.GAME_ERROR_BANNER.sizeDelta));
		float heightInUnit = Mathf.Abs (v2.y - v1.y);
		int dp = cameraCount == 1 ? 5 : 10;

		float sizeOfBanner = StaticField<TopBanner>.get.GAME_ERROR_BANNER.sizeDelta.y * (ad.Height * Screen.dpi / 160f + dp) / heightInUnit;
		sizeOfBanner = sizeOfBanner * Screen.height / StaticField<SetupButtons>.get.RawResolution.y;
		
		return sizeOfBanner;
	}

	internal void SetCameraCount (System.Collections.Generic.List<GameAbstract> currentGame, SessionData sess)
	{
		// Cameras are taken in game order, so camera i, shaker i and currentGame[i] describe the
		// same game.
		MainCameras = currentGame.Select (g => g.gameCamera).ToArray ();
		shakers = new ShakerAdditionalVector[MainCameras.Length];
	                     
		for (int i = 0; i < MainCameras.Length; i++) {
			MainCameras [i].gameObject.SetActiveFix (true, true);
			// A random start time shifts where each shaker samples Perlin noise, so the cameras do
			// not shake in unison.
			shakers [i] = new ShakerAdditionalVector (UnityEngine.Random.Range (0, 100000));
		}
		
		Vector2 canvasRect = new Vector2 (StaticField<MainManager>.get.canvasRect.rect.width, StaticField<MainManager>.get.canvasRect.rect.height);

		float sizeOfBanner = GetBannerSize (currentGame.Count);
		AdSize ad = currentGame.Count == 1 ? StaticField<AdsManager>.get.TOP100_SIZE : StaticField<AdsManager>.get.TOP50_SIZE;
		AdPosition curentAdPosition = sess.PlayersCount == 1 ? AdPosition.Top : AdPosition.Center;

		StaticField<TopBanner>.get.Create_GAME_BANNER (ad, curentAdPosition);

		float targetCameraRectWidth = 1f;
		// Example: canvas height 1000 and banner 100 give a usable height fraction of 0.9 and a
		// bottom offset of 0.1 in viewport units.
		float targetCameraRectHeight = (canvasRect.y - sizeOfBanner) / canvasRect.y;
		float targetCameraOffsetY = sizeOfBanner / canvasRect.y;
	
		Vector2 bannerSize = StaticField<TopBanner>.get.GAME_ERROR_BANNER.sizeDelta;
		bannerSize.y = sizeOfBanner;
		StaticField<TopBanner>.get.GAME_ERROR_BANNER.sizeDelta = bannerSize;
		
		Vector2 bannerPosition = StaticField<TopBanner>.get.GAME_ERROR_BANNER.anchoredPosition;
		// Top placement keeps y at 0; otherwise the banner moves down by half the usable height,
		// e.g. -0.9 / 2 * 1000 = -450.
		bannerPosition.y = curentAdPosition == AdPosition.Top ? 0 : -targetCameraRectHeight / 2 * canvasRect.y;
		StaticField<TopBanner>.get.GAME_ERROR_BANNER.anchoredPosition = bannerPosition;

		switch (MainCameras.Length) {
			case 0:
				break;
			case 1:
				MainCameras [0].rect = new Rect (0f, targetCameraOffsetY, targetCameraRectWidth, targetCameraRectHeight);
				break;
			case 2:
				// With the example numbers, the upper half spans 0.55 to 1.0 and the lower half
				// spans 0 to 0.45, leaving the 0.1 band between them. Three cameras split the
				// lower half in two, and four split both halves.
				MainCameras [0].rect = new Rect (0f, targetCameraRectHeight / 2 + targetCameraOffsetY, targetCameraRectWidth, targetCameraRectHeight / 2);
				MainCameras [1].rect = new Rect (0, 0, targetCameraRectWidth, targetCameraRectHeight / 2);
				break;
			case 3:
				MainCameras [0].rect = new Rect (0f, targetCameraRectHeight / 2 + targetCameraOffsetY, targetCameraRectWidth, targetCameraRectHeight / 2);
				MainCameras [1].rect = new Rect (0f, 0f, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				MainCameras [2].rect = new Rect (targetCameraRectWidth / 2, 0f, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				break;
			case 4:
				MainCameras [0].rect = new Rect (0, targetCameraRectHeight / 2 + targetCameraOffsetY, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				MainCameras [1].rect = new Rect (targetCameraRectWidth / 2, targetCameraRectHeight / 2 + targetCameraOffsetY, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				MainCameras [2].rect = new Rect (0, 0, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				MainCameras [3].rect = new Rect (targetCameraRectWidth / 2, 0, targetCameraRectWidth / 2, targetCameraRectHeight / 2);
				break;
		}
		// Requires sess.PlayersCount not to exceed the number of games; each player's UI is fitted
		// to that camera's viewport and rotation.
		for (int i = 0; i < sess.PlayersCount; i++) {
			currentGame [i].uimanager.uiscaler.SetRectScreen (MainCameras[i].rect, sess.PlayerRotation[i]);
		}
	}

	/// <summary>
	/// Returns the first camera whose pixel viewport contains the point and falls back to the first
	/// camera, so at least one camera is needed.
	/// </summary>
	internal Camera GameCamera (Vector2 screenPos)
	{
		for (int i = 0; i < MainCameras.Length; i++) {
			if (GameCameraPixelRect (i).Contains (screenPos)) {
				return MainCameras [i];
			}
		}
		return MainCameras [0];
	}

	Rect rect;

	/// <summary>
	/// Scales the normalized viewport to pixels, e.g. (0.5, 0, 0.5, 0.45) on 1080x1920 gives (540,
	/// 0, 540, 864). The shared rect field is overwritten on each call, but Rect is a struct, so
	/// the caller gets its own copy.
	/// </summary>
	internal Rect GameCameraPixelRect (int index)
	{
		rect = MainCameras [index].rect;
		rect.x *= Screen.width;
		rect.y *= Screen.height;
		rect.width *= Screen.width;
		rect.height *= Screen.height;
		return rect;
	}

	internal Rect GameCameraPixelRect (Camera cam)
	{
		rect = cam.rect;
		rect.x *= Screen.width;
		rect.y *= Screen.height;
		rect.width *= Screen.width;
		rect.height *= Screen.height;
		return rect;
	}
}




/// <summary>
/// Produces a smoothly wandering 3D offset from Perlin noise; amp sets its size, speed sets how
/// fast noise time advances, and startTime picks where in the noise it samples.
/// </summary>
public class ShakerAdditionalVector
{
	public float startWiggle_amp = 0.2f;
	public float startWiggle_speed = 0.2f;
	internal float startTime = 0;
	public float Wiggle_amp = 0.2f;
	public float Wiggle_speed = 0.2f;

	private double wiggle_time = 0;
	private Vector3 oldAdditional = Vector3.zero;
	private Vector3 speed = Vector3.zero;
	public float delay = 0;
	public bool ui = false;

	public ShakerAdditionalVector (float starttime, float _Wiggle_amp, float _Wiggle_speed)
	{
		startTime = starttime;
		startWiggle_amp = Wiggle_amp = _Wiggle_amp;
		startWiggle_speed = Wiggle_speed = _Wiggle_speed;
	}

	public ShakerAdditionalVector (float starttime): this (starttime, 1.2f, 0.2f)
	{
		
	}

	internal Vector3 GetVector (float delta)
	{
		// A zero delta leaves noise time unchanged and returns the last vector, so a paused frame
		// holds the offset.
		if (delta != 0f) {
			wiggle_time += delta * Wiggle_speed;
			
			// Three rows of the same noise (y 0, 50 and 25) give separate values per axis;
			// subtracting amp / 2 centres each roughly in ±0.6 at the default amp of 1.2.
			oldAdditional.Set (
				               Mathf.PerlinNoise (((float)wiggle_time + startTime), 0) * Wiggle_amp - Wiggle_amp / 2,
				               Mathf.PerlinNoise (((float)wiggle_time + startTime), 50) * Wiggle_amp - Wiggle_amp / 2,
				               Mathf.PerlinNoise (((float)wiggle_time + startTime), 25) * Wiggle_amp - Wiggle_amp / 2
			               );
		}
		return oldAdditional;
	}

	/// <summary>
	/// Tilts opposite to the last offset from GetVector, scaled by m, with z rotation left at 0.
	/// </summary>
	internal Quaternion GetRotation (float m = 5)
	{

		return Quaternion.Euler (
			-oldAdditional.x * m, 
			-oldAdditional.y * m, 
			0
		);

	}

}
