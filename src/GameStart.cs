/*
 * Runs the start screen of the game. A coroutine sets up ads, DOTween, saved records, UI strings
 * and scaling, fades a logo in, builds the main menu and wires its buttons, then fades the logo
 * out over the menu. Saved best records are read once from PlayerPrefs into RankOfPlayers, and
 * ShowSpecialLock uses them to show best times and to lift each level's lock once the level before
 * it has a positive score. Starting a mode builds a game screen, attaches Manager or RageManager
 * to it and detaches the menu, and ShowHome puts the same menu back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FairyGUI;
using FairyGUI.Utils;
using DG.Tweening;

public class GameStart : MonoBehaviour {
	/// <summary>
	/// Joined with a GameType name to form both the PlayerPrefs key and the RankOfPlayers key, e.g.
	/// RecordPrefix + GameType.Simple gives "saolei1_Simple".
	/// </summary>
	public static string RecordPrefix = "saolei1_";

	GComponent _window;

	/// <summary>
	/// Assigned at the start of Start, so it is null before this component's Start has run.
	/// </summary>
	public static GameStart Instance;

	AudioSource _audioSource;
	/// <summary>
	/// Either "_zh" or "_en". It is appended to "Text/UI" to choose the strings resource, and it
	/// also picks the language button's state.
	/// </summary>
	public string _languagePost;
	/// <summary>
	/// Mirrors the "sound" pref. PlayBackMusic checks it, so music cannot start while sound is off.
	/// </summary>
	bool _soundEnabled;
	public Dictionary<string, Player> RankOfPlayers = new Dictionary<string, Player>();

	/// <summary>
	/// Runs as a coroutine, and each `yield return 1` waits one frame.
	/// </summary>
	IEnumerator Start () {
		Instance = this;

		_audioSource = GetComponent<AudioSource>();

		// 初始化广告
		Admanager.Initialize ();

		// 禁止休眠
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		// 程序在后台依然执行
		Application.runInBackground = true;

		//DOTween初始化  
		DOTween.Init();  
		DOTween.defaultEaseType = Ease.Linear; 
			
		//读取各难度的记录
		GetRanks();

		//设置默认字体
		UIConfig.defaultFont = "方正综艺_GBK,Gill Sans Ultra Bold,";
		//设置按钮默认音效
		UIConfig.buttonSound = Resources.Load<AudioClip>("Sound/btn");

		//加载语言配置
		LoadLanguage ();

		//设置适配
		GRoot.inst.SetContentScaleFactor(1080, 1920);

		//加载初始UI
		UIPackage.AddPackage("UI/Main");
		GComponent logo = UIPackage.CreateObject("Main", "logo").asCom;
		GImage image = logo.GetChild("n1").asImage;
		image.alpha = 0;
		GRoot.inst.AddChild(logo);
		Tools.SetComponentFullScreen (logo);

		// Alpha grows by frame time, so the fade takes about one second at any frame rate, e.g.
		// roughly 60 steps of 0.0167 at 60 fps.
		float alpha = 0;
		while(true)
		{
			alpha += Time.deltaTime;
			image.alpha = Mathf.Clamp01(alpha);

			if(alpha >= 1) break;
			yield return 1;
		}

		//加载主窗口
		_window = UIPackage.CreateObject("Main", "主界面").asCom;
		//加载声音
		LoadSound(true);

		// 帮助
		_window.GetChild ("btnHelp").onClick.Add (OnHelp);

		// 排行榜按钮
		if(Application.platform == RuntimePlatform.IPhonePlayer)
			_window.GetChild ("btnRank").onClick.Add (OnRank);
		else
			_window.GetChild ("btnRank").visible = false;

		// 跳转到其他游戏
		_window.GetChild ("btnMoreGame").onClick.Add(OnMoreGame);
			
		// 选择难度-简单
		_window.GetChild ("btnSimple").onClick.Add (() => {
			OnClassGameStart(GameType.Simple);
		});
		// 选择难度-中级
		_window.GetChild ("btnMiddle").onClick.Add (() => {
			OnClassGameStart(GameType.Middle);
		});
		// 选择难度-高级
		_window.GetChild ("btnHard").onClick.Add (() => {
			OnClassGameStart(GameType.Hard);
		});
		// 选择难度-噩梦
		_window.GetChild ("btnNightMare").onClick.Add (() => {
			OnClassGameStart(GameType.NightMare);
		});
        // 选择难度-狂奔
        _window.GetChild("btnRage").onClick.Add(() => {
            OnRageGameStart();
        });

        ShowSpecialLock ();

		// 语言选择
		_window.GetChild ("btnLan").onClick.Add (() => {
			// Passing an explicit language reloads the whole scene, so this Start runs again with
			// the new strings.
			if(_languagePost == "_zh")
				LoadLanguage("_en");
			else
				LoadLanguage("_zh");
		});
		if(_languagePost == "_zh")
			_window.GetChild ("btnLan").asCom.GetController ("c1").SetSelectedIndex (1);
		else
			_window.GetChild ("btnLan").asCom.GetController ("c1").SetSelectedIndex (0);
		// 声音开关
		_window.GetChild ("btnSound").onClick.Add (()=>{
			LoadSound();
		});

		Tools.SetComponentFullScreen (_window);
		// Index 0 puts the menu beneath the logo, so the logo fades out on top of it.
		GRoot.inst.AddChildAt(_window, 0);

		alpha = 1;
		while(true)
		{
			alpha -= Time.deltaTime;
			image.alpha = Mathf.Clamp01(alpha);

			if(alpha <= 0) break;
			yield return 1;
		}

		logo.Dispose();
		//用户第一次进入清况下自动弹出帮助
		if(!PlayerPrefs.HasKey("firstenter")){
			PlayerPrefs.SetInt ("firstenter", 1);
			OnHelp (null);
		}
	}

	/// <summary>
	/// Each level shows its best time when its score is above 0 and then hides the next level's
	/// lock. Simple is always unlocked. Locks are only ever hidden here, and OnClassGameStart reads
	/// their visibility to allow entry. For example, if Hard has score 0, NightMare's lock is left
	/// unchanged.
	/// </summary>
	void ShowSpecialLock()
	{
        // The Rage score is shown as a plain number, and the field is left empty when the score is
        // 0.
        _window.GetChild("btnRage").asCom.GetChild("txtScore").text = RankOfPlayers[RecordPrefix + GameType.Rage].Score > 0 ? RankOfPlayers[RecordPrefix + GameType.Rage].Score.ToString() : string.Empty;

        _window.GetChild ("btnSimple").asCom.GetChild ("imageLock").visible = false;
		string key = RecordPrefix + GameType.Simple;
		Player player = RankOfPlayers[key];
		if (player.Score > 0) {
			_window.GetChild ("btnSimple").asCom.GetChild ("txtTime").text = Tools.FormatPercentSeconds(player.Score);
			_window.GetChild ("btnMiddle").asCom.GetChild ("imageLock").visible = false;
		}else{
			_window.GetChild ("btnSimple").asCom.GetChild ("txtTime").text = string.Empty;
		}
        
        player = RankOfPlayers[RecordPrefix + GameType.Middle];
		if (player.Score > 0) {
			_window.GetChild ("btnMiddle").asCom.GetChild ("txtTime").text = Tools.FormatPercentSeconds(player.Score);
			_window.GetChild ("btnHard").asCom.GetChild ("imageLock").visible = false;
		}else{
			_window.GetChild ("btnMiddle").asCom.GetChild ("txtTime").text = string.Empty;
		}

		player = RankOfPlayers[RecordPrefix + GameType.Hard];
		if (player.Score > 0) {
			_window.GetChild ("btnHard").asCom.GetChild ("txtTime").text = Tools.FormatPercentSeconds(player.Score);
			_window.GetChild ("btnNightMare").asCom.GetChild ("imageLock").visible = false;
		}else{
			_window.GetChild ("btnHard").asCom.GetChild ("txtTime").text = string.Empty;
		}

		player = RankOfPlayers[RecordPrefix + GameType.NightMare];
		if (player.Score > 0) {
			_window.GetChild ("btnNightMare").asCom.GetChild ("txtTime").text = Tools.FormatPercentSeconds(player.Score);
		}else{
			_window.GetChild ("btnNightMare").asCom.GetChild ("txtTime").text = string.Empty;
		}	
	}


	/// <summary>
	/// With an empty argument, the language is the saved "lan" pref, or else "_zh" for any Chinese
	/// system language and "_en" otherwise. Strings are reloaded when the language is chosen this
	/// way or actually changes. Any non-empty argument tears down the UI and reloads the scene.
	/// </summary>
	void LoadLanguage(string languagePost = ""){

		bool setLanguageAuto = false;
		//为空时读取保存的语言或系统语言
		if(string.IsNullOrEmpty(languagePost))
		{
			_languagePost = PlayerPrefs.GetString ("lan");			
			if(string.IsNullOrEmpty (_languagePost)){
				if (Application.systemLanguage == SystemLanguage.ChineseTraditional || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.Chinese){
					_languagePost = "_zh";
				} else {
					_languagePost = "_en";
				}
			}
			
			setLanguageAuto = true;
		}
		else if(_languagePost != languagePost)
		{
			_languagePost = languagePost;
			setLanguageAuto = true;
		}

		if(setLanguageAuto)
		{
			// Saved so that the next call with an empty argument picks the same language.
			PlayerPrefs.SetString ("lan", _languagePost);

			//加载文本描述资源
			XML xml = new XML (Resources.Load<TextAsset> ("Text/UI"+_languagePost).text);
			// Start calls this before AddPackage, so objects created from the package use these
			// strings.
			UIPackage.SetStringsSource (xml);
		}

		//切换界面需要重新加载
		if(!string.IsNullOrEmpty(languagePost))
		{
			// Disposes every root child and drops the packages, so the reloaded scene's Start can
			// add "UI/Main" again without duplicates.
			GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
		    UIPackage.RemoveAllPackages();

			UnityEngine.SceneManagement.SceneManager.LoadScene("GameStart");
		}
	}

	/// <summary>
	/// When not first, this toggles: a saved 1 makes `GetInt == 0` false and sound goes off, while
	/// a saved 0 turns it on. On the first call a missing key means sound is on. The result is
	/// written back, so the next toggle flips it again.
	/// </summary>
	void LoadSound(bool isFirst = false){
		//第一次加载声音
		if(isFirst){
			//判断声音开关为开启状态
			if(PlayerPrefs.HasKey ("sound")){
				_soundEnabled = (PlayerPrefs.GetInt("sound") > 0);
			}else{
				_soundEnabled = true;
			}
		}else{
			_soundEnabled = (PlayerPrefs.GetInt("sound") == 0);
		}

		if (_soundEnabled) {
			_window.GetChild ("btnSound").asCom.GetController ("c1").SetSelectedIndex (1);
			PlayerPrefs.SetInt ("sound", 1);
			GRoot.inst.EnableSound();
			PlayBackMusic (true);
		}else{
			_window.GetChild ("btnSound").asCom.GetController ("c1").SetSelectedIndex (0);
			PlayerPrefs.SetInt ("sound", 0);

			GRoot.inst.DisableSound();
			PlayBackMusic (false);
		}
	}

	/// <summary>
	/// Music plays only when requested and sound is enabled. Disabling the AudioSource stops any
	/// playing music.
	/// </summary>
	public void PlayBackMusic(bool play){
		if (play && _soundEnabled) {
			_audioSource.enabled = true;
			_audioSource.Play ();
		}else{
			_audioSource.enabled = false;
		}
	}

	/// <summary>
	/// The title's own text is used as the format string, so a title containing {0} with score 120
	/// shows 120 there.
	/// </summary>
	public void ShowTip(int score)
	{
		GComponent tipWindow = UIPackage.CreateObject("Main", "提示窗口").asCom;
		Tools.SetComponentFullScreen (tipWindow);

		string msg = tipWindow.GetChild ("title").text;
		msg = string.Format (msg, score);
		tipWindow.GetChild ("title").text = msg;

		tipWindow.GetChild ("n4").onClick.Add (()=>{
			tipWindow.Dispose ();
		});

		GRoot.inst.AddChild (tipWindow);
	}

	void GetRanks()
	{
		// One default Player per mode, so ShowSpecialLock finds every key even when nothing has
		// been saved.
		RankOfPlayers.Add (RecordPrefix + GameType.Simple, new Player ());
		RankOfPlayers.Add (RecordPrefix + GameType.Middle, new Player ());
		RankOfPlayers.Add (RecordPrefix + GameType.Hard, new Player ());
		RankOfPlayers.Add (RecordPrefix + GameType.NightMare, new Player ());
        RankOfPlayers.Add(RecordPrefix + GameType.Rage, new Player());

        foreach (string key in RankOfPlayers.Keys) {
			if(PlayerPrefs.HasKey (key)){
				string playerStr = PlayerPrefs.GetString (key);
				// Records are stored as "name:score". Splitting at the last colon lets names
				// contain colons, e.g. "a:b:90" gives Name "a:b" and Score 90. Text without a
				// colon leaves the default Player, and the part after the colon must parse as an
				// int.
				int index = playerStr.LastIndexOf (":");
				if (index >= 0) {
					Player player = RankOfPlayers [key];
					player.Name = playerStr.Substring (0, index);
					player.Score = int.Parse (playerStr.Substring (index + 1));
				}
			}
		}
	}
	/// <summary>
	/// Opens the store page that matches the distribution channel reported by Admanager. When no
	/// channel matches, the button only closes the window.
	/// </summary>
	private void OnMoreGame(EventContext context){
		GComponent homeShowWindow = UIPackage.CreateObject("Main", "跳转窗口").asCom;
		Tools.SetComponentFullScreen (homeShowWindow);
		GRoot.inst.AddChild (homeShowWindow);

		homeShowWindow.GetChild ("btnClose").onClick.Add (()=>{
			homeShowWindow.Dispose();
		});

		homeShowWindow.GetChild("btnOk").onClick.Add(()=>{
			if(Admanager.Instance.IsOfficial()){
				Application.OpenURL("http://www.example-studio.example/games.php");
			}else if(Admanager.Instance.IsGooglePlay()){
				Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Studio");
			}else if(Admanager.Instance.IsAppStore()){
				Application.OpenURL("https://itunes.apple.com/cn/developer/example-studio/id000000000");
			}
			homeShowWindow.Dispose();
		});
	}
	/// <summary>
	/// Authenticates first if needed. If authentication fails, nothing is shown.
	/// </summary>
	private void OnRank(EventContext context){
		if(Social.localUser.authenticated){
			Social.ShowLeaderboardUI();
		}else{
			Social.localUser.Authenticate ((bool success)=>{
				if(success){
					Social.ShowLeaderboardUI();
				}
			});
		}
	}
	private void OnHelp(EventContext context){
		GComponent helpWindow = UIPackage.CreateObject("Main", "帮助窗口").asCom;
		Tools.SetComponentFullScreen (helpWindow);

		helpWindow.GetChild ("btnOk").onClick.Add (()=>{
			helpWindow.Dispose();
		});
		GList list = helpWindow.GetChild ("list").asList;
		// After a scroll ends, controller c1 is set to 0 at the list's left edge (percX 0) and to
		// 1 anywhere else.
		list.scrollPane.onScrollEnd.Add (()=>{
			if(list.scrollPane.percX == 0)
			{
				helpWindow.GetController ("c1").SetSelectedIndex(0);
			}else{
				helpWindow.GetController ("c1").SetSelectedIndex(1);
			}
		});
		GRoot.inst.AddChild (helpWindow);
	}

	/// <summary>
	/// Entry depends only on the lock images' visibility set by ShowSpecialLock. Simple has no case
	/// in the switch, so it always enters. A locked level shows a popup and returns without
	/// building a game.
	/// </summary>
	private void OnClassGameStart(GameType gameType){
		bool canEnter = true;
		switch (gameType) {
			case GameType.Middle:
				if (_window.GetChild ("btnMiddle").asCom.GetChild ("imageLock").visible) {
					canEnter = false;
				}
				break;
			case GameType.Hard:
				if (_window.GetChild ("btnHard").asCom.GetChild ("imageLock").visible) {
					canEnter = false;
				}
				break;
			case GameType.NightMare:
				if (_window.GetChild ("btnNightMare").asCom.GetChild ("imageLock").visible) {
					canEnter = false;
				}
				break;
		}

		if (!canEnter) {
			GComponent noRightWindow = UIPackage.CreateObject("Main", "锁按键提示窗口").asCom;
			Tools.SetComponentFullScreen (noRightWindow);

			noRightWindow.GetChild ("btnOk").onClick.Add (()=>{
				noRightWindow.Dispose();
			});
			GRoot.inst.AddChild (noRightWindow);
			return;
		}
			
		GComponent gameScene = UIPackage.CreateObject ("Main", "经典模式界面").asCom;
		gameScene.name = "Game";
		Tools.SetComponentFullScreen (gameScene);
		GRoot.inst.AddChild (gameScene);
		// AddComponent runs Awake at once, and GameType is assigned afterwards, so Manager sees it
		// from Start onward but not in Awake.
		Manager manager = gameScene.displayObject.gameObject.AddComponent<Manager> ();
		// Detached rather than disposed, so ShowHome can add the same menu back.
		_window.RemoveFromParent ();
		manager.GameType = gameType;
	}

	private void OnRageGameStart(){
		GComponent rageScene = UIPackage.CreateObject ("Main", "狂奔模式界面").asCom;
		rageScene.name = "Game";
		Tools.SetComponentFullScreen (rageScene);
		GRoot.inst.AddChild (rageScene);
		rageScene.displayObject.gameObject.AddComponent<RageManager> ();
		_window.RemoveFromParent ();
	}
	/// <summary>
	/// Refreshes the locks and best times so that scores from the finished game show up on the
	/// menu.
	/// </summary>
	public void ShowHome(){
		PlayBackMusic (true);
		GRoot.inst.AddChild (_window);
		Admanager.Instance.ShowBannerAd (ADType.Home);
		ShowSpecialLock ();
		Admanager.Instance.ShowFullScreenAd (null);
	}

	/// <summary>
	/// Loads the clip through Resources.Load on every call and plays it through GRoot's one-shot
	/// sound.
	/// </summary>
	public void PlayClickGridSound(){
		GRoot.inst.PlayOneShotSound (Resources.Load<AudioClip> ("Sound/grid"));
	}

	public void PlayClickMineSound(){
		GRoot.inst.PlayOneShotSound (Resources.Load<AudioClip> ("Sound/boom"));
	}

	public void PlayFlagSound(){
		GRoot.inst.PlayOneShotSound (Resources.Load<AudioClip> ("Sound/flag"));
    }
}
