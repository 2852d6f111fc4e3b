/*
 * Animates a map barrier by sampling clip ANIM1 at a chosen normalized time rather than letting
 * the Animator run. While a play is in progress, the time advances by the clip's length. Otherwise
 * the pose is 1 when every map item of blockWay is completed, and 0 if not. It also runs in edit
 * mode, and OnEnable calls Update so the pose is set at once.
 */
using System.Linq;
using UnityEngine;
using Assets.Adventure.Sripts;

/// <summary>
/// Задвижка на карте
/// </summary>
[ExecuteInEditMode]
class MapDoor : MonoBehaviour {

	// обьект в который вставлен скрипт
	public NextWays blockWay;
	/// <summary>
	/// -1 means no play in progress; otherwise this is the normalized clip time, from 0 to 1.
	/// </summary>
	float playTime = -1f;

	public Animator animator;

	/// <summary>
	/// Last normalized time sampled, or -1 before any sample; compared against 0 and 1 to switch
	/// the Animator off.
	/// </summary>
	float cacheFade = -1;

	internal bool PlayAnimation {
		get {
			return playTime != -1f;
		}
		set {
			// Any assigned value, even false, starts a play from 0.
			playTime = 0f;
		}
	}

	public GameObject NowPlayingObjects;

	void AwakeManual() {
		AnimBeh anim = animator.GetComponent<AnimBeh>();
		if(anim)
			Destroy(anim);
	}

	/// <summary>
	/// Проиграть анимацию
	/// </summary>
	[ContextMenu("Play")]
	public void EditorPlay() {
		PlayAnimation = true;
	}
	/// <summary>
	/// быстрый запуск
	/// </summary>
	void OnEnable() {
		if(blockWay.mapItems != null)
			Update();
	}
	/// <summary>
	/// обновление
	/// </summary>
	internal void Update() {
		// When showers are not allowed, the playing objects are hidden and no sampling happens.
		if(!StaticField<Menu_ADVENTURE>.get.AllowShowers) {
			if(NowPlayingObjects.activeSelf)
				NowPlayingObjects.gameObject.SetActive(false);
			return;
		}
		// проиграть анимацию
		if(playTime != -1f) {
			// Example: a 2-second clip advances 0.5 per second; reaching 1 returns to the idle
			// value -1.
			playTime += (Time.deltaTime / animator.runtimeAnimatorController.animationClips[0].length);
			if(playTime >= 1f)
				playTime = -1;

		}
		NowPlayingObjects.gameObject.SetActive(playTime != -1f);

		float getPos = playTime;
		if(getPos == -1) {
			getPos = blockWay.mapItems.All(i => i.IsCompleted) ? 1f : 0f;
		}

		if(cacheFade == 0 || cacheFade == 1) {
			if(getPos == cacheFade) {
				animator.enabled = false;
			}
		}
		if(!animator.enabled)
			if(getPos > 0 && getPos < 1 || cacheFade != playTime) {
				animator.enabled = true;
			}
		if(animator.gameObject.activeInHierarchy && animator.enabled) {
			animator.Play("ANIM1", 0, getPos);
			cacheFade = getPos;
		}
	}

}
