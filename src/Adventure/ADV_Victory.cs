/*
 * Shows the popup after a pole is finished. Show reads the pole's star count and completion flag
 * before and after Menu_ADVENTURE.Sinc records the result. It then either only refreshes the
 * menus, or closes the levels window and calls ShowFinaly. ShowFinaly opens the window, registers
 * it for escape handling and spawns one ShopItem per bonus at From. Update opens the chest after
 * two seconds and flies the items along the curve built from To, and BackAction undoes the window
 * registration.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Окно завершения полюса
/// </summary>
class ADV_Victory : MonoBehaviour, ESCAPECALLER {
	// префаб картинки
	public ShopItem newItemPrefab;
	// сундуки
	public GameObject sundukClose;
	public GameObject sundukOpen;
	// расчет траектории
	public Transform From;
	public Transform[] To;
	// анимация показа
	public WindowsBackwardAnimator animator;
	// звездочки
	public GameObject[] stars;
	public Text poleName;
	public ButtonOverride backBut;
	public ParticleSystem ps;
	// бонусы для сбора
	ShopItem[] unlockItems = new ShopItem[0];

	/// <summary>
	/// Seconds since the items were spawned, then since the chest opened; reset at each of those
	/// two points.
	/// </summary>
	float waitTime;
	/// процесс старта
	void AwakeManual() {
		// скрывается
		this.gameObject.SetActive(false);
		// префаб тоже скрыть
		newItemPrefab.gameObject.SetActive(false);

		backBut.onClick += delegate {
			BackAction();
		};
	}
	
	internal void ShowBanner(int count) {
		StaticField<AdsManager>.get.ShowNativeBanner(count);
	}

	/// <summary>
	/// Отображение
	/// </summary>
	public void Show(string aggregate, Protection.intCS scores, string displayName) {
		StaticField<Menu_ADVENTURE>.get.upper.ShowText(StaticField<TextManager>.get.ProgressSave);
		// Only the part before the first '#' identifies the pole for star and completion lookups,
		// e.g. "X#2" gives "X".
		string fullPoleName = displayName.Split('#')[0];
		// Read before Sinc so that a star gain and a first completion can be detected afterwards.
		int oldStCount = StaticField<Menu_ADVENTURE>.get.GetMinStars(fullPoleName);
		bool AlredyComp = StaticField<Menu_ADVENTURE>.get.GetComple(fullPoleName);
		bool haveMoreBonuses = false;
		// Sinc is called once and its result deduplicated; the star and completion reads after it
		// see the updated state.
		string[] bons = StaticField<Menu_ADVENTURE>.get.Sinc(aggregate, scores, displayName, out haveMoreBonuses).Distinct().ToArray();
		int newStCount = StaticField<Menu_ADVENTURE>.get.GetMinStars(fullPoleName) - oldStCount;
		bool greatest = StaticField<Menu_ADVENTURE>.get.GetComple(fullPoleName);
		int newStars = StaticField<Menu_ADVENTURE>.get.GetMinStars(fullPoleName);

		// Lights the total star count after this run, not only the gain.
		for(int i = 0; i < stars.Length; i++)	// отобразить старые звезды
			stars[i].SetActive(i < newStars);

		poleName.text = StaticField<Menu_ADVENTURE>.get.LevelsWindow.GetPoleNameText(fullPoleName);	// отобразить имя

		// Pole still not complete: only the star flash on the levels window is enabled and the
		// popup is not shown.
		if(!greatest) {
			StaticField<Menu_ADVENTURE>.get.LevelsWindow.EnableStarFlash = true;
			StaticField<MenuManager>.get.RefreshWindows();
			return;
		}
		// A replay of a completed pole with no new stars and no bonuses shows no popup.
		if(AlredyComp && newStCount == 0 && bons.Length == 0) {	// если повтор прохода -> выход
			StaticField<MenuManager>.get.RefreshWindows();
			return;
		}

		// The levels window is closed through its own BackAction if open, otherwise only the menu
		// sound plays; either way it is then hidden and its openTime reset.
		StaticField<Menu_ADVENTURE>.get.EnableStarFlash = true;
		// закрыть все и показать основную страницу
		if(StaticField<Menu_ADVENTURE>.get.LevelsWindow.NowOpen)
			StaticField<Menu_ADVENTURE>.get.LevelsWindow.BackAction();
		else {
			StaticField<SoundManager>.get.MenuMover();
		}
		StaticField<Menu_ADVENTURE>.get.LevelsWindow.gameObject.SetActive(false);
		StaticField<Menu_ADVENTURE>.get.LevelsWindow.openTime = 0f;

		//если дополнительный полюс то выход
		if(fullPoleName.ToUpper().Contains("LOCK")) {
			StaticField<MenuManager>.get.RefreshWindows();
			return;
		}

		// удалить из уже открытых
		foreach(ShopItem it in unlockItems) {
			GameObject.Destroy(it.gameObject);
		}
		unlockItems = new ShopItem[0];
		
		ShowFinaly(bons, haveMoreBonuses);

		StaticField<MenuManager>.get.RefreshWindows();
	}

	internal void ShowFinaly(string[] bons, bool haveMoreBonuses) {
		// удалить из уже открытых
		foreach(ShopItem it in unlockItems) {
			GameObject.Destroy(it.gameObject);
		}
		unlockItems = new ShopItem[0];

		// открыть окно
		animator.openTime = 0f;
		animator.Open();
		// окно отменить
		StaticField<MainManager>.get.AddEscaper(StaticField<MenuManager>.get.currentMenuState, this);

		// звук открытия
		StaticField<SoundManager>.get.VICTORY();
		// состояния объектов
		if(bons.Length == 0 && !haveMoreBonuses) {
			sundukClose.SetActive(false);
			sundukOpen.SetActive(false);
		}
		else if(bons.Length == 0) {
			sundukClose.SetActive(true);
			sundukOpen.SetActive(false);
		}
		else {
			sundukClose.SetActive(true);
			sundukOpen.SetActive(false);
			waitTime = 0f;

			// создать бонусы
			unlockItems = new ShopItem[bons.Length];
			// The first MONEYMONEY entry is moved to the front so it sits at the first curve
			// position; the length is unchanged, so it still matches unlockItems.
			if(bons.Any(b => b.StartsWith("MONEYMONEY"))) {
				int ii = ArrayUtility.IndexOf(bons, b => b.StartsWith("MONEYMONEY"));
				string valEx = bons[ii];
				ArrayUtility.RemoveAt(ref bons, ii);
				if(bons.Length == 0) {
					ArrayUtility.Add(ref bons, valEx);
				}
				else
					ArrayUtility.Insert(ref bons, 0, valEx);
			}
			for(int i = 0; i < bons.Length; i++) {
				// Each clone takes the prefab's parent and sibling slot and starts at From; Update
				// moves it from there.
				unlockItems[i] = Instantiate(newItemPrefab, newItemPrefab.transform.parent);
				unlockItems[i].transform.position = From.position;
				unlockItems[i].transform.SetSiblingIndex(newItemPrefab.transform.GetSiblingIndex());
				unlockItems[i].gameObject.SetActive(true);
				unlockItems[i].image.sprite = StaticField<Menu_ADVENTURE>.get.GetStoreSprite(bons[i]);
				unlockItems[i].ItemNameText.text = StaticField<Menu_ADVENTURE>.get.GetStoreName(bons[i]);
				// Copied to a local so each listener keeps its own entry.
				string bonsLocal = bons[i];
				// Money entries show a message with the text after the ten-character MONEYMONEY
				// prefix, e.g. MONEYMONEY20 gives 20; other entries open the shop for that item.
				if(!bons[i].StartsWith("MONEYMONEY")) {
					unlockItems[i].GetComponent<OprtimizeButtons>().methods.AddListener(delegate {
						OnClick(bonsLocal);
					});
				}
				else {
					unlockItems[i].GetComponent<OprtimizeButtons>().methods.AddListener(delegate {
						StaticField<WindowsManager>.get.ShowMessageWindow(StaticField<TextShop>.get.INAPP_YouGet20Item.Replace("[1]", bonsLocal.Substring(10)), //
							new[] { "[0]" }, new[] { StaticField<ShopWindow>.get.MoneySprite }, null);
					});
				}
			}
		}
	}

	/// <summary>
	/// отображение
	/// </summary>
	/// <param name="name"></param>
	void OnClick(string name) {
		StaticField<ShopWindow>.get.Open(StaticField<Menu_ADVENTURE>.get, name);
	}

	void Update() {
		// анимация показа
		if(unlockItems.Length != 0) {
			waitTime += Time.deltaTime;
			// After more than two seconds with the closed chest shown, the open chest replaces it,
			// particles play and the timer restarts for the flight.
			if(waitTime > 2f && sundukClose.activeInHierarchy) {
				sundukClose.SetActive(false);
				sundukOpen.SetActive(true);
				ps.Play(true);
				waitTime = 0f;
			}
			// перемещение бонусов
			if(sundukOpen.gameObject.activeInHierarchy) {
				// The flight eases in and out over 1.2 seconds after the chest opens.
				float time = Mathf.SmoothStep(0f, 1f, MathFix.Clamp(waitTime, 0f, 1.2f) / 1.2f);
				float maxOffsetSet = 0.25f;
				// Spacing is 1/(n-1) capped at 0.25, and the group is centred. Three items give
				// step 0.25, start 0.25, so t = 0.25, 0.5, 0.75. One item sits at 0.5, and six
				// span 0 to 1 in steps of 0.2.
				float offSet = unlockItems.Length <= 1 ? 0 : 1f / (unlockItems.Length - 1);
				offSet = Math.Min(maxOffsetSet, offSet);
				float getBegOffset = 1f - MathFix.Clamp(offSet * (unlockItems.Length - 1), 0, 1f);
				getBegOffset /= 2f;
				for(int i = 0; i < unlockItems.Length; i++) {
					unlockItems[i].transform.position = Vector3.Lerp(From.position, GetTo(getBegOffset + (offSet * i)), time);
					var scale = unlockItems[i].transform.parent.localScale;
					// Dividing by the parent's x scale keeps the item's scale times the parent's
					// at 1.315.
					float itemScale = 1.315f / scale[0];
					scale[0] = scale[1] = scale[2] = itemScale;
					unlockItems[i].transform.localScale = scale;
				}
			}
		}
	}
	/// <summary>
	/// получить координату кривой от 0 до 1
	/// </summary>
	/// <param name="t"></param>
	/// <returns></returns>
	Vector3 GetTo(float t) {
		// Cubic Bézier with control points To[0] to To[3]. t = 0 gives To[0] and t = 1 gives
		// To[3]; t = 0.5 weights them 0.125, 0.375, 0.375 and 0.125.
		float rev = 1f - t;
		return Mathf.Pow(t, 0) * Mathf.Pow(rev, 3) * To[0].position
		+ Mathf.Pow(t, 1) * Mathf.Pow(rev, 2) * To[1].position * 3
		+ Mathf.Pow(t, 2) * Mathf.Pow(rev, 1) * To[2].position * 3
		+ Mathf.Pow(t, 3) * Mathf.Pow(rev, 0) * To[3].position;
	}

	/// <summary>
	/// Отменить
	/// </summary>
	public void BackAction() {
		// Reverses ShowFinaly: closes the animator, removes the escape handler for the current
		// menu state and refreshes the menus.
		animator.Close();
		StaticField<SoundManager>.get.MenuMover();
		StaticField<MainManager>.get.RemoveEscaper(StaticField<MenuManager>.get.currentMenuState, this);
		StaticField<MenuManager>.get.RefreshWindows();
	}
}
