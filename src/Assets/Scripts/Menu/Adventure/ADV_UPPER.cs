/*
 * Runs the top bar of the adventure page: animated counters for stars, money and experience, a
 * sliding console message and the skip button. Setting targetStar, targetMoney or targetExp starts
 * a one-second tween that Update advances each frame. ShowText starts the console slide, which
 * UpdateConsole moves. skipAllow is polled every frame to fade the skip animator in or out, and
 * Skip asks for confirmation before marking the current pole skipped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Верхняя панелька на странице "БОЙ"
/// </summary>
internal class ADV_UPPER : MonoBehaviour {
	// обьекты
	public Animator SkipAnimator;
	public Text consoleText;
	public RectTransform consoleRect;
	// анимация консоли
	float consoleTime = 0f;
	float backTime = 0f;
	// количество ресов
	[SerializeField]
	Text starCount, StoneCount;
	[SerializeField]
	Text Exp;
	// эфекты звездочек
	public ParticleSystem StarParts;
	public ParticleSystem MoneyParts;
	// анимация звездочек
	internal float _targetStartime, _curStar;
	internal int _fromtStar, _targetStar;
	internal float _targetMoneytime, _curMoney;
	internal int _fromMoney, _targetMoney;
	internal float _targetExptime, _curExp;
	internal int _fromExp, _targetExp;

	public help Help;

	/// <summary>
	/// Skip button fade, from 0 hidden to 1 shown.
	/// </summary>
	float m_skipTime;
	float cacheFade = -1;

	// создание
	void AwakeManual() {
		AnimBeh anim = SkipAnimator.GetComponent<AnimBeh>();
		if(anim)
			Destroy(anim);
	}
	/// <summary>
	/// Отображение страницы усиления
	/// </summary>
	public void ShowLevels() {
		StaticField<Menu_ADVENTURE>.get.LVLUP.Open();
	}
	/// <summary>
	/// Пропустить уровень
	/// </summary>
	public void Skip() {
		if(!skipAllow)
			return;
		if(Help.gameObject.activeInHierarchy)
			Help.CloseHelp();
		// Placeholders [1] and [2] get 2 and 1, and [0] is drawn with the money sprite.
		StaticField<WindowsManager>.get.ShowConformWindow(StaticField<TextManager>.get.SkipLevelMoney.Replace("[1]", "2").Replace("[2]", "1"), //
			new string[] { "[0]" }, //
			new Sprite[] { StaticField<ShopWindow>.get.MoneySprite }, //
			null //
			, delegate {
				// skipAllow is tested again when the action runs, not only when Skip starts.
				System.Action action = delegate {
					if(!skipAllow)
						return;
					StaticField<Menu_ADVENTURE>.get.SetSkip(StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet);
					StaticField<MenuManager>.get.RefreshWindows(-1);
					MoneyParts.Play(true);
				};
				// The skip action is handed to ShopWindow.upgrade with 2 and runs only if upgrade
				// invokes it.
				StaticField<ShopWindow>.get.upgrade(2, action);
			});
	}
	bool skipAllow {
		get {
			if(!StaticField<Menu_ADVENTURE>.get.LevelsWindow.gameObject.activeSelf)
				return false;
			// Skipping requires an open levels window, a pole name containing POLE and an
			// incomplete current level. There must also be fewer than 3 recorded skips, with
			// lastSelect and unlockAll both unset.
			bool isCan = StaticField<Menu_ADVENTURE>.get.GetSkip(StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet) >= 3 //
				|| StaticField<Menu_ADVENTURE>.get.LevelsWindow.lastSelect //
				|| StaticField<Menu_ADVENTURE>.get.LevelsWindow.unlockAll;
			return !isCan && StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet.ToUpper().Contains("POLE") //
				&& !StaticField<Menu_ADVENTURE>.get.IsComplete(StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet, //
					StaticField<Menu_ADVENTURE>.get.LevelsWindow.CurrentLevelInd);
		}
	}

	internal void ShowText(string str) {
		consoleText.text = str;
		// Three seconds of display followed by a return phase, both on unscaled time.
		consoleTime = 3f;
		backTime = 1f;
	}

	void UpdateConsole() {
		Vector2 vec = consoleRect.anchoredPosition;
		if(consoleTime != 0f) {
			consoleTime = Math.Max(0f, consoleTime - Time.unscaledDeltaTime);
			// Mathf.Lerp clamps t, so the text stays off-screen right while consoleTime falls from
			// 3 to 2.5. It then slides in over the next 0.25 s and holds at 0 until the time runs
			// out.
			vec.x = Mathf.Lerp(StaticField<MainManager>.get.canvasRect.rect.width, 0f, (2.5f - consoleTime) * 4);
		} else {
			// backTime then drops at four times speed, moving the text off to the left over 0.25
			// s.
			backTime = Math.Max(0f, backTime - Time.unscaledDeltaTime * 4);
			vec.x = Mathf.Lerp(0f, -StaticField<MainManager>.get.canvasRect.rect.width, 1f - backTime);
		}
		consoleRect.anchoredPosition = vec;
	}

	internal int targetStar {
		// анимация изменения
		set {
			// The tween restarts from the value currently shown, and only when the target changes,
			// so repeated equal sets do not reset it.
			if(value != _targetStar) {
				_fromtStar = (int)_curStar;
				_targetStar = value;
				_targetStartime = 0;
			}
		}
	}
	internal int targetMoney {
		// анимация изменения
		set {
			if(value != _targetMoney) {
				_fromMoney = (int)_curMoney;
				_targetMoney = value;
				_targetMoneytime = 0;
			}
		}
	}
	internal int targetExp {
		// анимация изменения
		set {
			if(value != _targetExp) {
				_fromExp = (int)_curExp;
				_targetExp = value;
				_targetExptime = 0;
			}
		}
	}

	void Update() {
		// обновление анимации
		_targetStartime = Mathf.Clamp01(_targetStartime + Time.deltaTime);
		_targetMoneytime = Mathf.Clamp01(_targetMoneytime + Time.deltaTime);
		_targetExptime = Mathf.Clamp01(_targetExptime + Time.deltaTime);
		// Each tween lasts one second of scaled time: going from 10 to 20, the counter shows 15
		// after 0.5 s.
		_curStar = Mathf.Lerp(_fromtStar, _targetStar, _targetStartime);
		_curMoney = Mathf.Lerp(_fromMoney, _targetMoney, _targetMoneytime);
		_curExp = Mathf.Lerp(_fromExp, _targetExp, _targetExptime);
		starCount.text = ((int)_curStar).ToString();
		StoneCount.text = ((int)_curMoney).ToString();
		Exp.text = ((int)_curExp).ToString();
		// обновление консоли
		UpdateConsole();
		// анимация пропуска
		m_skipTime = MathFix.Clamp(m_skipTime + (skipAllow ? Time.unscaledDeltaTime * 2 : -Time.unscaledDeltaTime * 2), 0, 1);

		// m_skipTime moves toward 1 or 0 at 2 per unscaled second, so a full fade takes 0.5 s. The
		// Animator is switched off once the last sample equals an end value that m_skipTime still
		// holds, and back on while the fade is between 0 and 1.
		if(cacheFade == 0 || cacheFade == 1) {
			if(m_skipTime == cacheFade) {
				SkipAnimator.enabled = false;
			}
		}
		if(!SkipAnimator.enabled) {
			if(m_skipTime > 0 && m_skipTime < 1) {
				SkipAnimator.enabled = true;
			}
		}
		if(SkipAnimator.gameObject.activeInHierarchy && SkipAnimator.enabled) {
			SkipAnimator.Play("ANIM1", 0, m_skipTime);
			cacheFade = m_skipTime;
		}

		// The help opens when the skip button is above 0.9, on pole EGY_POLE_B, with no help key
		// stored in PlayerPrefs; at 0.9 or below it is hidden.
		if(m_skipTime > 0.9) {
			if(!Help.gameObject.activeInHierarchy && StaticField<Menu_ADVENTURE>.get.LevelsWindow.currentPoleGet == "EGY_POLE_B" //
				&& !PlayerPrefs.HasKey("help")) {
				Help.ShopHelp();
			}
		} else
			Help.gameObject.SetActive(false);
	}
}
