/*
 * Plays Unity Ads videos and AdMob banners, gated by a day number read from the network. NowUpdate
 * runs the GetTime coroutine on a helper object that persists across scenes. GetTime reads the
 * HTTP Date header, stores the day of the month in day and requests Unity Ads initialization. The
 * Day getter requests a fresh value when the stored one is old. RewarsVideoShow grants rewards
 * through its result callback. ShowNativeBanner and ShowMenuBanner only set flags;
 * CheckShowNativeBanner and CheckShowMenuBanner, called later, play the video and close and
 * recreate the banner objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Networking;

internal class AdsManager : StaticField<AdsManager>, ESCAPECALLER
{
	internal const string TOP100_ID = "YOUR_ADMOB_TOP100_AD_UNIT_ID";
	/// <summary>
	/// Builds a new 320x80 size on each read; LOAD_DATA passes it to TopBanner for the top banner.
	/// </summary>
	internal AdSize TOP100_SIZE {
		get {
			return new AdSize(320, 80);
		}
	}
	internal const string TOP50_ID = "YOUR_ADMOB_TOP50_AD_UNIT_ID";
	internal AdSize TOP50_SIZE {
		get {
			return new AdSize(320, 40);
		}
	}
	internal const string LEVELEND250 = "YOUR_ADMOB_LEVELEND250_AD_UNIT_ID";
	/// <summary>
	/// CreateBanner uses this size for every non-Unity banner, centered on screen.
	/// </summary>
	internal AdSize LEVELEND250_SIZE = AdSize.MediumRectangle;

	private const string FULL_SCREEN_BANNER_ID = "YOUR_ADMOB_FULL_SCREEN_AD_UNIT_ID";
	private const string VIDEO_BANNER_ID = "YOUR_ADMOB_VIDEO_AD_UNIT_ID";

	/// <summary>
	/// Time.time when GetTime last started; the Day getter uses it to space out requests.
	/// </summary>
	private static float lastUpdate;

	private void Start() {
		NowUpdate();
	}

	/// <summary>
	/// Returns the first reply, converted to local time, from a host whose health field is "0".
	/// Returns DateTime.MinValue if none of the tried hosts give one.
	/// </summary>
	public static DateTime GetFastestNISTDate() {
		DateTime result = DateTime.MinValue;
		string[] nistTimeServers = new[] {
			"nist1-ny.ustiming.org",
			"nist1-nj.ustiming.org",
			"nist1-pa.ustiming.org",
			"time-a.nist.gov",
			"time-b.nist.gov",
			"nist1.aol-va.symmetricom.com",
			"nist1.columbiacountyga.gov",
			"nist1-chi.ustiming.org",
			"nist.expertsmi.com",
			"nist.netservicesgroup.com"
		};
		// Random sort keys shuffle the ten hosts; at most five are tried, in that order.
		foreach(string nistTimeServer in nistTimeServers.OrderBy(s => MyRandom.Take.NextDouble()).Take(5)) {
			try {
				string timeData = string.Empty;
				// Port 13 is the daytime service; the reply is read until the server closes the
				// connection.
				using(var reader = new StreamReader(new System.Net.Sockets.TcpClient(nistTimeServer, 13).GetStream())) {
					timeData = reader.ReadToEnd();
				}
				if(!string.IsNullOrEmpty(timeData)) {
					var timeDataChunks = timeData.Split(' ');
					if(timeDataChunks.Length >= 6) {
						var healthStatus = timeDataChunks[5];
						if(healthStatus == "0") {
							var date = timeDataChunks[1].Split('-');
							var time = timeDataChunks[2].Split(':');
							// The year field has two digits, so 2000 is added. A DateTime built
							// this way has unspecified kind, which ToLocalTime treats as UTC.
							result = new DateTime(Convert.ToInt32(date[0]) + 2000, Convert.ToInt32(date[1]), Convert.ToInt32(date[2]), Convert.ToInt32(time[0]), Convert.ToInt32(time[1]), Convert.ToInt32(time[2])).ToLocalTime();
							return result;
						}
					}
				}
			} catch {
			}
		}
		// Connection and parse errors are swallowed, so the loop moves on to the next host.
		return result;
	}
	/// <summary>
	/// nowUpdate blocks a second GetTime while one is running. cs indexes servers. day stays -1
	/// until a day of the month has been parsed.
	/// </summary>
	static bool nowUpdate = false;
	static RotationObject corOb = null;
	static int cs = 0;
	static string[] servers = new string[] {
		"http://www.google.com",
		"http://www.microsoft.com"
	};
	static Protection.intCS day = new Protection.intCS(-1);
	internal static void NowUpdate() {
		if(nowUpdate)
			return;
		nowUpdate = true;
		// The coroutine host is built once and kept across scene loads, so the request survives
		// scene changes.
		if(corOb == null) {
			corOb = new GameObject("corOb").AddComponent<RotationObject>();
			corOb.NoGameMan = true;
			GameObject.DontDestroyOnLoad(corOb.gameObject);
		}
		
		corOb.StartCoroutine(GetTime());
	}
	public static IEnumerator GetTime() {
		lastUpdate = Time.time;
		using UnityWebRequest www = UnityWebRequest.Get(Environment.GetEnvironmentVariable("DOTS_TIME") ?? servers[cs]);
		yield return www.Send();
		nowUpdate = false;
		// A missing Date header counts as failure: day goes back to unknown and the next request
		// uses the next server, wrapping to the first.
		if(www.GetResponseHeader("date") == null) {
			cs++;
			day.Set(-1);
			if(cs >= servers.Length)
				cs = 0;
		} else {
			// In a Date header the weekday ends with a comma, the year has four digits and the
			// time contains colons, so the first token that survives is the day of the month; "07"
			// trims to "7" and gives 7.
			var split = www.GetResponseHeader("date").Split(' ');
			for(int i = 0; i < split.Length; i++) {
				var item = split[i];
				string k = item.TrimStart('0');
				if(k.Length > 2 || k.Any(ch => !ch.IsNumeric()))
					continue;
				
				
				int dd;
				if(int.TryParse(k, out dd)) {
					InitializeRewardAds();
					// STD keeps the first day ever parsed; later fetches leave it unchanged.
					if(!PlayerPrefs.HasKey("STD"))
						PlayerPrefs.SetInt("STD", dd);
					day.Set(dd);
					break;
				}
			}
		}
	}
	internal static int Day {
		get {
			// While the day is unknown, a retry starts if more than 10 s have passed since the
			// last request, or during the first 10 s of play. A known day is refreshed after 10
			// minutes.
			if((day == -1 && (Time.time - lastUpdate > 10 || Time.time < 10)) || (day != -1 && Time.time - lastUpdate > 10 * 60)) {
				NowUpdate();
			}
			return day;
		}
	}


	internal INTERSTITAL_ADAPTER rwdBanner;

	internal bool RewardOnScree;


	private static float timeOut = 999;
	internal bool IsInitialize {
		get {
			return Advertisement.isInitialized;
		}
	}
	/// <summary>
	/// Throttles initialization to about one attempt per 10 s. timeOut starts at 999, so the first
	/// call at startup always proceeds.
	/// </summary>
	private static void InitializeRewardAds() {
		timeOut += Time.deltaTime;
		if(Math.Abs(Time.time - timeOut) < 10) {
			return;
		} else
			timeOut = Time.time;
		if(!Advertisement.isInitialized) {
			Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);
		}
	}
	internal bool ShowReward = false;
	internal void OnFailedConnect() {
		NowUpdate();
	}
	internal bool USE_REWARD_UNITYADS = true;
	/// <summary>
	/// UADS is 0 when unset. A stored value of 0 or more selects "rewardedVideo"; -1 selects the
	/// other placement. This matches the choice RewarsVideoShow makes.
	/// </summary>
	internal bool IsReadyReward() {
		int i = PlayerPrefs.GetInt("UADS") + 1;
		bool use = i >= 1;
		return Advertisement.IsReady(use ? "rewardedVideo" : "nOREWARNOSKIP");
	}
	Action REFR;
	/// <summary>
	/// If Unity Ads is not initialized or no video is ready, this requests initialization or simply
	/// returns without showing anything; the caller must try again.
	/// </summary>
	public void RewarsVideoShow(Action refresh, Action<Protection.intCS> onReward) {
		REFR = refresh;
		ShowReward = true;
		RewardOnScree = false;
		if(!IsInitialize) {
			InitializeRewardAds();
			return;
		}
		if(!IsReadyReward()) {
			return;
		}
		if(USE_REWARD_UNITYADS) {
			ShowOptions options = new ShowOptions();
			RewardOnScree = true;
			int i = PlayerPrefs.GetInt("UADS") + 1;
			bool use = i >= 1;
			// The placements alternate. Stored 0 gives i=1, which shows "rewardedVideo" and stores
			// -1. The next call gives i=0, which shows the other placement and stores 0.
			if(use) {
				i = -1;
			}
			PlayerPrefs.SetInt("UADS", i);
			PlayerPrefs.Save();
			options.resultCallback += (result) => {


				Action act = () => {
					if(!ShowReward)
						return;
					onReward(new Protection.intCS(1));
				};

				switch(result) {
					case ShowResult.Failed:
						OnFailedConnect();
						break;
					// A skip grants the reward only on the non-"rewardedVideo" placement; a
					// finished video always grants it while ShowReward is still true.
					case ShowResult.Skipped:
						if(!use)
							act();
						break;
					case ShowResult.Finished:
						act();
						break;
					default:
						throw new ArgumentOutOfRangeException("result", result, null);
				}
				// After any handled result the refresh action runs and both flags reset.
				REFR();
				ShowReward = false;
				RewardOnScree = false;
			};
			Advertisement.Show(use ? "rewardedVideo" : "nOREWARNOSKIP", options);
		}
	}


	private void InstanceOnOnRewardedVideoAdClosed(object sender, EventArgs e) {
		REFR();
	}
	private void InstanceOnOnRewardedVideoAdClosed() {
		REFR();
	}
	internal bool NativeShow { get {
			return nativeButton.gameObject.activeSelf;
		} }
	private BANNER_ADAPTER nativeBanner, menuBanner;
	private bool nativeWasCreate = false;
	/// <summary>
	/// nativeWasCreate makes repeat calls do nothing until a close or a failed load clears it.
	/// </summary>
	public void CreateNativeBanner() {
		if(nativeWasCreate)
			return;
		nativeWasCreate = true;

		if(nativeBanner != null) {
			nativeBanner.Hide();
			nativeBanner.Destroy();
		}
		nativeBanner = CreateBanner(BANS.UNITY);
	}

	List<BANNER_ADAPTER> bans = new List<BANNER_ADAPTER>();

	/// <summary>
	/// Unity-type adapters get no ad unit and are never added to bans. Other types load an AdMob
	/// medium rectangle, hide it once loaded, and join bans.
	/// </summary>
	BANNER_ADAPTER CreateBanner(BANS bansType) {
		BANNER_ADAPTER res = null;
		if(bansType == BANS.UNITY) {
			res = new BANNER_ADAPTER(null, bansType);
		} else {
			res = BANNER_ADAPTER.GenerateBanner(LEVELEND250, LEVELEND250_SIZE, AdPosition.Center, bansType);

			res.OnAdLoaded += (sender, args) => {
				res.Hide();
			};
			res.OnAdClosed += (sender, args) => {
				nativeWasCreate = false;
			};
			res.OnAdFailedToLoad += (sender, args) => {
				nativeWasCreate = false;
			};

			res.LoadAd(BANNER_ADAPTER.GetRequest());
			bans.Add(res);
		}
		return res;
	}

	/// <summary>
	/// An unset age counts as 16; stored values are clamped to 6–25, so a stored 3 reads as 6 and
	/// GetChild returns true.
	/// </summary>
	internal int GetAge() {
		if(!PlayerPrefs.HasKey("AGE"))
			return 16;
		return Mathf.Clamp(PlayerPrefs.GetInt("AGE"), 6, 25);
	}

	internal bool GetChild() {
		return GetAge() < 13;
	}

	/// <summary>
	/// Counts accumulate in "ban", even while Unity Ads is not initialized. Each time the total
	/// reaches 7, 7 is taken off and a show is queued: 5 plus 3 gives 8, which leaves 1 and sets
	/// needShow.
	/// </summary>
	public void ShowNativeBanner(int count) {
		if(!nativeWasCreate)
			CreateNativeBanner();
		if(!PlayerPrefs.HasKey("ban"))
			PlayerPrefs.SetInt("ban", 0);
		PlayerPrefs.SetInt("ban", PlayerPrefs.GetInt("ban") + count);
		PlayerPrefs.Save();
		if(!IsInitialize) {
			InitializeRewardAds();

			return;
		}
		if(PlayerPrefs.GetInt("ban") < 7) {
			return;
		}

		PlayerPrefs.SetInt("ban", PlayerPrefs.GetInt("ban") - 7);
		PlayerPrefs.Save();
		needShow = true;
	}
	/// <summary>
	/// Uses the flag set by ShowNativeBanner. Unity-type banners play the "video" placement, and
	/// any result closes the banner, which also prepares a new one.
	/// </summary>
	internal void CheckShowNativeBanner() {
		if(!needShow)
			return;

		if(nativeBanner == null) {
			nativeWasCreate = false;
			CreateNativeBanner();
		}

		if(!IsInitialize) {
			InitializeRewardAds();
			return;
		}
		StaticField<MainManager>.get.EventBraker(null, null);
		if(nativeBanner.Type == BANS.UNITY) {
			needShow = false;
			var options = new ShowOptions();
			options.resultCallback += result => {
				switch(result) {
					case ShowResult.Finished:
						break;
					case ShowResult.Skipped:
						break;
					case ShowResult.Failed:
						break;
					default:
						throw new ArgumentOutOfRangeException("result", result, null);
				}
				CloseNativeBanner();
			};

			Advertisement.Show("video", options);
			return;
		}
		// The AdMob path shows only a loaded banner; otherwise needShow stays set and a later call
		// tries again.
		if(nativeBanner.Type == BANS.ADMOB && nativeBanner != null && nativeBanner.IsLoaded) {
			nativeState = 1;
			nativeBanner.Show();
			nativeTime = 0;
			needShow = false;
			nativeButton.gameObject.SetActive(true);
		}
	}

	float nativeTime = 0;

	int nativeState = 0;//0 - нету 1 - ждет показа 2 - ждет закрытия
	public void CloseNativeBanner() {
		if(nativeBanner != null) {
			bans.Remove(nativeBanner);
			nativeBanner.Hide();
			nativeBanner.Destroy();
		}
		bans = bans.Where(b => b != null).ToList();
		// The button stays visible only while AdMob banners remain in bans; the native banner is
		// then rebuilt at once and state 2 is entered.
		nativeButton.gameObject.SetActive(bans.Count != 0);
		nativeWasCreate = false;
		nativeBanner = null;
		CreateNativeBanner();
		nativeState = 2;
		nativeTime = 0;
	}
	bool needShow = false, needShowMenuBan = false;

	/// <summary>
	/// Queues a menu video without the once-per-day check, unless one is already queued.
	/// </summary>
	internal void IgnoreDauys_ShowMenuBanner() {
		if(needShowMenuBan)
			return;
		needShowMenuBan = true;
		menuBanner = CreateBanner(BANS.UNITY);
	}


	/// <summary>
	/// Needs a known day, a CBMD value different from it, and a completed intro. CBMD holds only a
	/// day-of-month number.
	/// </summary>
	internal void ShowMenuBanner() {
		if(Day == -1 ||
			PlayerPrefs.GetInt("CBMD") == Day ||
			!StaticField<Menu_ADVENTURE>.get.IntroComplete())
			return;

		if(!IsInitialize) {
			InitializeRewardAds();
			return;
		}

		PlayerPrefs.SetInt("CBMD", Day);
		PlayerPrefs.Save();
		needShowMenuBan = true;
		menuBanner = CreateBanner(BANS.UNITY);
	}

	/// <summary>
	/// Only Unity-type menu banners are played; for any other type needShowMenuBan stays set.
	/// </summary>
	internal void CheckShowMenuBanner() {
		if(!needShowMenuBan)
			return;
		if(!IsInitialize) {
			InitializeRewardAds();
			return;
		}
		StaticField<MainManager>.get.EventBraker(null, null);
		if(menuBanner.Type == BANS.UNITY) {
			needShowMenuBan = false;
			var options = new ShowOptions();
			options.resultCallback += result => {
				switch(result) {
					case ShowResult.Finished:
						break;
					case ShowResult.Skipped:
						break;
					case ShowResult.Failed:
						break;
					default:
						throw new ArgumentOutOfRangeException("result", result, null);
				}
				CloseMenuBanner();
			};

			Advertisement.Show("video", options);
		}
	}


	public void CloseMenuBanner() {
		if(menuBanner != null) {
			bans.Remove(menuBanner);
			menuBanner.Hide();
			menuBanner.Destroy();
		}
		bans = bans.Where(b => b != null).ToList();
		nativeButton.gameObject.SetActive(bans.Count != 0);

		menuBanner = null;
	}

	/// <summary>
	/// Closes both tracked banners, then hides and destroys any AdMob banners left in bans.
	/// </summary>
	public void BackAction() {
		CloseNativeBanner();
		CloseMenuBanner();
		foreach(var banner in bans) {
			banner.Hide();
			banner.Destroy();
		}
		bans.Clear();

		nativeButton.gameObject.SetActive(false);
	}

	/// <summary>
	/// The native timer rises at 4 per second, capped at 1. In state 2 the banner is closed again
	/// once it hits 1, about a quarter second later.
	/// </summary>
	void Update() {
		if(nativeBanner != null && nativeBanner.IsOnScreen) {
			nativeTime += Time.deltaTime * 4;
			nativeTime = Math.Min(nativeTime, 1);
			if(nativeState == 1) {

			} else if(nativeState == 2 && nativeTime == 1) {
				CloseNativeBanner();
			}
		}
	}

	public ButtonOverride nativeButton;

	/// <summary>
	/// Removing BackAction before adding it keeps repeated calls from subscribing it twice.
	/// </summary>
	private void AwakeManual() {
		nativeButton.onClick -= BackAction;
		nativeButton.onClick += BackAction;
		InitializeRewardAds();
		LOAD_DATA();
	}



	internal void LOAD_DATA() {
		StaticField<TopBanner>.get.Create_GAME_BANNER(TOP100_SIZE, AdPosition.Top);
	}
	private void InterstitialOnOnAdClosed(object sender, EventArgs eventArgs) {
		Application.Quit();
	}

	public WindowCustom ErrorConnectionWindow;

	internal bool InterstandShowing = false;
}
