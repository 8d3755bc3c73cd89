/*
 * Runs one Minesweeper round on a FairyGUI board: setting GameType picks the grid size and mine
 * count, builds one Element per cell (loading their UI asynchronously), places mines and lays the
 * board out, scaled to fit its container. Cell clicks flow through OnElementClick, which either
 * ends the round through GameLoss or uncovers cells with FloodFillUncover and then flags every
 * mine whose surroundings are fully uncovered. Flagging decrements LeftMineNum, and reaching zero
 * starts GameWin. _playState is shared by the timer in Update, the pause and focus handlers, the
 * click handler and the end-of-round coroutines. Pinch zoom and scrolling are enabled only when
 * the board is larger than its container.
 */
using System;
using System.Collections;
using FairyGUI;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Manager : MonoBehaviour
{

    private GComponent _ui;

    /// <summary>
    /// Resolved lazily from the GRoot child "Game" on first access and cached, so that child must
    /// exist before any member touching UI runs.
    /// </summary>
    public GComponent UI
    {
        get
        {
            if (_ui == null)
            {
                _ui = GRoot.inst.GetChild("Game").asCom;
            }
            return this._ui;
        }
    }
    private GObject _txtTimeUsed;
    private PlayState _playState;


    private GameType _gameType = GameType.Simple;
    /// <summary>
    /// Clicks before this real-time moment are ignored; the two-finger handlers push it 0.1 s ahead
    /// so that lifting fingers after a pinch does not open a cell. The starting value of -1 blocks
    /// nothing.
    /// </summary>
    private float _safeClickTime = -1f;
    /// <summary>
    /// Allows one ad-backed revival per round in GameLoss; GameRestart sets it back to true.
    /// </summary>
    private bool _isFirst = true;
    /// <summary>
    /// The setter also refreshes the "mineLeft" label and starts GameWin once the count reaches
    /// zero, so each decrement from DisplayMine can end the round.
    /// </summary>
    int LeftMineNum
    {
        get { return this._leftMineNum; }
        set
        {
            this._leftMineNum = value;
            UI.GetChild("mineLeft").text = value + "";
            if (value == 0)
            {
                StartCoroutine(GameWin());
            }
        }
    }

    /// <summary>
    /// Every write reformats the timer label as whole seconds, so _txtTimeUsed must be set (in
    /// Init) before the first write.
    /// </summary>
    float TimeUsed
    {
        get { return this._timeUsed; }
        set
        {
            _timeUsed = value;
            _txtTimeUsed.text = Tools.FormatSeconds((int)_timeUsed);
        }
    }
    private float _timeUsed;
    /// <summary>
    /// Position of the game container as first laid out; ResetGameContainerPos offsets from it, so
    /// it must be captured before any centering shift.
    /// </summary>
    private Vector2 _originGameContainerPos = Vector2.zero;
    private string  _classTipKey="classtip";
    private GObject _txtTip;
    /// <summary>
    /// Setting this starts a game: it loads the stored record for the mode and launches Init.
    /// </summary>
    public GameType GameType
    {
        get { return this._gameType; }
        set
        {
            this._gameType = value;
            GameStart.Instance.PlayBackMusic(false);
            this.ScoreRecord = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + value].Score;
            StartCoroutine(Init());
        }
    }
    /// <summary>
    /// Mines not yet flagged; OnElementClick removes each one as soon as DisplayMine flags it, so
    /// every mine is flagged at most once.
    /// </summary>
    private List<Element> _mines=new List<Element>();


    /// <summary>
    /// Reuses the existing Element grid and UI instead of rebuilding it: it resets counters and
    /// cells, scatters new mines and refits the board into its container.
    /// </summary>
    public void GameRestart()
    {
        _playState = PlayState.NotStart;
        this.LeftMineNum = _totalMineNum;
        _mines.Clear();
        _isFirst = true;
        this.TimeUsed = 0;
        _visitFlag = 0;
        _mineCheckFlag = 0;
        for (int i = 0; i < _row; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                Elements[i, j].Reset();
            }
        }
        // Must come after the Reset loop and the _mines.Clear call, because SetMines retries any
        // cell that is still marked as a mine and appends to _mines.
        SetMines();

        GComponent gameContainer = UI.GetChild("gameContainer").asCom;
        gameContainer.xy = _originGameContainerPos;
        GComponent elementMap = gameContainer.GetChildAt(0).asCom;
        if (elementMap.width <= gameContainer.width && elementMap.height <= gameContainer.height)
        {
            _scale = 1;
            elementMap.xy = Vector2.zero;
            ResetGameContainerPos(elementMap, _scale);
        }
        else
        {
            // The smaller of the two ratios keeps the whole board visible: a 3300-wide map in a
            // 1000-by-1200 container gives min(0.303, 0.364) = 0.303.
            _scale = Mathf.Min(gameContainer.width / elementMap.width, gameContainer.height / elementMap.height);
            elementMap.xy = new Vector2(0, 0);
            elementMap.scale = new Vector2(_scale, _scale);
            ResetGameContainerPos(elementMap, _scale);
        }
        gameContainer.SetBoundsChangedFlag();
        gameContainer.EnsureBoundsCorrect();


    }
    // Use this for initialization
    IEnumerator Init()
    {
        UI.GetChild("btnPause").onClick.Add(BtnPauseClick);
        _txtTimeUsed = UI.GetChild("timeUsed");
        _txtTip = UI.GetChild("txtTip");
        // The zoom hint appears only in the non-Simple modes and only until OnPinch stores the
        // "classtip" key.
        if (this.GameType!=GameType.Simple&&!PlayerPrefs.HasKey(_classTipKey))
        {
            _txtTip.text = GameStart.Instance._languagePost=="_zh"? "放大扫雷区域可以方便点击":"Zoom out sweeping area make easy click ";
            _txtTip.visible = true;
        }
        InitParam();
        // Layout waits for InitElements to finish, because that coroutine completes only after
        // every cell's asynchronously created UI exists.
        yield return StartCoroutine(InitElements());
        LayoutElements();
    }

    private void LayoutElements()
    {
        GComponent gameContainer = UI.GetChild("gameContainer").asCom;
        // Captured before any resizing, so ResetGameContainerPos always centres relative to this
        // original spot.
        _originGameContainerPos = gameContainer.position;
        GComponent MineGame = gameContainer.GetChildAt(0).asCom;
        MineGame.width = _column * _elementSize;
        MineGame.height = _row * _elementSize;
        // With 110-pixel cells, Simple mode gives a 990-by-990 board; only a board that overflows
        // the container is scaled down and given pinch and touch handlers.
        if (MineGame.width <= gameContainer.width && MineGame.height <= gameContainer.height)
        {
            _scale = 1;
            MineGame.xy = Vector2.zero;
            ResetGameContainerPos(MineGame, _scale);
        }
        else
        {
            _scale = Mathf.Min(gameContainer.width / MineGame.width, gameContainer.height / MineGame.height);
            MineGame.xy = new Vector2(0, 0);
            MineGame.scale = new Vector2(_scale, _scale);
            _pinchGesture = new PinchGesture(MineGame);
            _pinchGesture.onAction.Add(OnPinch);
            MineGame.onTouchBegin.Add(TouchBegin);

            ResetGameContainerPos(MineGame, _scale);
        }

        for (int i = 0; i < _row; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                // Cells are placed in row-major order: column j sets x and row i sets y, each cell
                // _elementSize apart.
                Elements[i, j].UI.xy = new Vector2(j * _elementSize, i * _elementSize);
                MineGame.AddChild(Elements[i, j].UI);
            }
        }
    }

    void Update()
    {
        // The clock advances only while Playing, so pausing, losing or winning freezes it.
        if (_playState == PlayState.Playing)
        {
            TimeUsed += Time.deltaTime;
        }
    }
    /// <summary>
    /// Losing focus pauses only a running game; regaining focus resumes it only if no window named
    /// "Pause" is on screen, so a pause the player opened stays open.
    /// </summary>
    void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            if (_playState == PlayState.Playing)
            {
                _playState = PlayState.Pause;
            }
        }
        else
        {
            if (_playState == PlayState.Pause)
            {
                if (GRoot.inst.GetChild("Pause")==null)
                {
                    this._playState = PlayState.Playing;
                }
            }
        }
    }

    /// <summary>
    /// Switches the banner from the home slot to the game slot, then pauses before showing the
    /// window, because ShowPauseWindow draws nothing unless the state is Pause.
    /// </summary>
    private void BtnPauseClick(EventContext context)
    {
        Admanager.Instance.HideBannerAd(ADType.Home);//首页
        Admanager.Instance.ShowBannerAd(ADType.Game); //游戏
        this._playState = PlayState.Pause;
        ShowPauseWindow();
    }

    private void ShowPauseWindow()
    {
        if (_playState != PlayState.Pause)
        {
            return;
        }
        GComponent pauseWindow = UIPackage.CreateObject("Main", "暂停窗口").asCom;
        pauseWindow.name = "Pause";
        Tools.SetComponentFullScreen(pauseWindow);
        GObject btnHome = pauseWindow.GetChild("btnHome");
        GObject btnGo = pauseWindow.GetChild("btnGo");
        btnHome.onClick.Add(()=>
        {
            Admanager.Instance.HideBannerAd(ADType.Game);
            // Disposes every root child, including the game UI, before returning to the home
            // screen.
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            GameStart.Instance.ShowHome();
        });
        btnGo.onClick.Add(() =>
        {
            pauseWindow.Dispose();
            _playState = PlayState.Playing;
            Admanager.Instance.HideBannerAd(ADType.Game);
            Admanager.Instance.ShowBannerAd(ADType.Home);
        });
        GRoot.inst.AddChild(pauseWindow);

    }
    private float _scale;
    /// <summary>
    /// When a second finger lands, this cancels scroll dragging and stores the pinch centre as a
    /// fraction of the board size for OnPinch to use.
    /// </summary>
    private void TouchBegin(EventContext context)
    {
        GComponent container = context.sender as GComponent;
        if (Stage.inst.touchCount == 2)
        {
            _safeClickTime = Time.realtimeSinceStartup + 0.1f;
            container.parent.scrollPane.CancelDragging();
            int[] indexes = new int[2];
            Stage.inst.GetAllTouch(indexes);
            Vector2 touchA = container.GlobalToLocal(Stage.inst.GetTouchPosition(indexes[0]));
            Vector2 touchB = container.GlobalToLocal(Stage.inst.GetTouchPosition(indexes[1]));
            Vector2 center = (touchA + touchB) / 2;
            // For example, a centre at x 495 on a 990-wide board gives _percent.x = 0.5.
            _percent = new Vector2(center.x / container.size.x, center.y / container.size.y);
        }
    }
    private Element[,] Elements;
    private int _visitFlag = 0;//每个元素标记ID,防止递归调用出现死循环
    private PinchGesture _pinchGesture;
    private Vector2 _percent;
    [SerializeField]
    private int _elementSize = 110;

    /// <summary>
    /// 镜头放大和缩小
    /// </summary>
    /// <param name="context"></param>
    private void OnPinch(EventContext context)
    {
        // The first pinch hides the zoom hint and stores the "classtip" key so Init does not show
        // the hint again.
        if (_txtTip.visible)
        {
            _txtTip.visible = false;
            PlayerPrefs.SetString(_classTipKey, "ok");
        }
        GComponent element = _pinchGesture.host.asCom;
        element.parent.scrollPane.CancelDragging();

        if (Stage.inst.touchCount == 2)
        {
            _safeClickTime = Time.realtimeSinceStartup + 0.1f;
            element.parent.scrollPane.CancelDragging();

            int[] indexes = new int[2];
            Stage.inst.GetAllTouch(indexes);
            Vector2 touchA = element.parent.GlobalToLocal(Stage.inst.GetTouchPosition(indexes[0]));
            Vector2 touchB = element.parent.GlobalToLocal(Stage.inst.GetTouchPosition(indexes[1]));
            Vector2 center = (touchA + touchB) / 2;


            // The gesture scale multiplies the current scale; the result is clamped between the
            // fit-to-container scale from layout and 1.5, so the board can never shrink below
            // fully visible.
            float scale = element.scale.x * _pinchGesture.scale;
            //控制scale
            scale = Mathf.Clamp(scale, _scale, 1.5f);
            element.scale = new Vector2(scale,scale);
            element.parent.SetBoundsChangedFlag();//强制重置边界
            // The bounds are refreshed before the scroll positions below are set, so the scroll
            // pane works with the board's new size.
            element.parent.EnsureBoundsCorrect();

            //确保位置不变
            element.parent.scrollPane.posX = _percent.x * element.size.x * scale - center.x;
            // These positions keep the board point recorded in TouchBegin under the current pinch
            // centre: with _percent.x 0.5, a 990-wide board at scale 1.2 and a centre x of 400,
            // posX = 0.5*990*1.2-400 = 194.
            element.parent.scrollPane.posY = _percent.y * element.size.x* scale - center.y;

            ResetGameContainerPos(element, scale);
        }
    }


    /// <summary>
    /// Centres the container when the scaled board is smaller than it on an axis, and otherwise
    /// pins it to the original position. For example, a 600-wide board inside a 1000-wide container
    /// moves 200 pixels right.
    /// </summary>
    private void ResetGameContainerPos(GComponent elementContainer, float scale)
    {
        if (elementContainer.size.x * scale < elementContainer.parent.width)
        {
            elementContainer.parent.x = _originGameContainerPos.x + (elementContainer.parent.width - elementContainer.width * scale) / 2;
        }
        else
        {
            elementContainer.parent.x = _originGameContainerPos.x;
        }
        if (elementContainer.size.x * scale < elementContainer.parent.height)
        {
            elementContainer.parent.y = _originGameContainerPos.y + (elementContainer.parent.height - elementContainer.height * scale) / 2;
        }
        else
        {
            elementContainer.parent.y = _originGameContainerPos.y;
        }
    }

    /// <summary>
    /// Creates every Element synchronously, and CreateUI attaches each one's UI later. _totalNum
    /// counts outstanding UI loads, and the loop waits one frame at a time until it reaches zero.
    /// </summary>
    IEnumerator InitElements()
    {

        _totalNum = _row * _column;
        Elements = new Element[_row, _column];
        for (var i = 0; i < _row; i++)
        {
            for (var j = 0; j < _column; j++)
            {
                Elements[i, j] = new Element();
                Elements[i, j].Row = i;
                Elements[i, j].Column = j;
                CreateUI(i, j);
            }
        }
        while (_totalNum != 0)
        {
            yield return 1;
        }
        SetMines();
    }

    int _totalNum;
    /// <summary>
    /// 设置地雷
    /// </summary>
    private void SetMines()
    {
        // Random placement: if a cell already holds a mine, i-- repeats that draw. The mine count
        // must therefore stay below the cell count, as it does in every InitParam mode, for
        // example 721 mines in 59*59 = 3481 cells.
        for (int i = 0; i < _totalMineNum; i++)
        {
            int row = UnityEngine.Random.Range(0, _row);
            int column = UnityEngine.Random.Range(0, _column);

            if (Elements[row, column].IsMine)
            {
                i--;
            }
            else
            {
                Elements[row, column].IsMine = true;
                _mines.Add(Elements[row,column]);
            }
        }
        for (int i = 0; i < _row; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                if (Elements[i, j].IsMine)
                {
                    continue;
                }

                // Mine cells keep their existing ContactMines value; only safe cells get a
                // neighbour count.
                Elements[i, j].ContactMines = GetNeighbourMineCount(i, j);
            }
        }
    }

    void CreateUI(int i, int j)
    {

        // The callback runs later, so i and j are captured per call. The cell's Element is stored
        // in UI.data so that OnElementClick can find it from the clicked object.
        UIPackage.CreateObjectAsync("Main", "格子", (result) =>
        {
            Elements[i, j].UI = result.asCom;
            Elements[i, j].UI.data = Elements[i, j];
            Elements[i, j].UI.onClick.Add(OnElementClick);
            // This countdown is what InitElements waits on.
            _totalNum--;
        });


    }

    void OnElementClick(EventContext context)
    {
        // Clicks are dropped while any touch is still down and during the short guard after a
        // pinch, so releasing a zoom does not open cells.
        if (Stage.inst.touchCount>=1)
        {
            return;
        }
        if (Time.realtimeSinceStartup < _safeClickTime)
        {
            return;
        }
        Element e = (context.sender as GObject).data as Element;
        if (e == null)
        {
            return;
        }
        if (e.IsDisplayed)
        {
            return;
        }

        // The first accepted click starts the clock. After a loss, a win or a pause, the next
        // check rejects the click.
        if (_playState== PlayState.NotStart)
        {
            _playState = PlayState.Playing;
        }
        if (_playState != PlayState.Playing)
        {
            return;
        }
      
        GameStart.Instance.PlayClickGridSound();

        if (e.IsMine)
        {
            GameStart.Instance.PlayClickMineSound();
            e.ShowMine(MineState.Explosion);
            StartCoroutine(GameLoss(e));
        }
        else
        {
            e.ShowNum();
            _visitFlag++;
            // The clicked cell was shown just above, so skipDisplayed is false for this first
            // call; otherwise the fill would stop right away. Each click uses a new _visitFlag, so
            // marks from earlier fills do not block this one.
            FloodFillUncover(e.Row, e.Column, _visitFlag, false);
            var flag = false;
            // The loop runs backwards so that RemoveAt does not shift mines that are still to be
            // checked.
            for (int i = _mines.Count - 1; i >=0; i--)
            {
                if (DisplayMine(_mines[i].Row,_mines[i].Column))
                {
                    _mines.RemoveAt(i);
                    flag = true;
                }
            }
            if (flag)
            {
                GameStart.Instance.PlayFlagSound();
            }

        }


    }

    IEnumerator GameLoss(Element element)
    {
        _playState = PlayState.Lost;
        // Four yoyo loops of 0.2 s make the mine blink for 0.8 s, which matches the wait below.
        element.UI.TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
        element.UI.alpha = 1;
        yield return new WaitForSeconds(0.8f);
        // On the first loss of a round, an ad is offered as a revival. If the ad succeeds, the
        // mine is covered again and play resumes with no revival left. If the ad fails or the
        // window is closed, the lost window appears.
        if (_isFirst)
        {
      
            GComponent adWindow = UIPackage.CreateObject("Main", "经典看广告窗口").asCom;
            Tools.SetComponentFullScreen(adWindow);
            //显示广告结果
            Action<bool> ShowAdResult = (bool adIsReady) =>
            {
                if (adIsReady)
                {
                    adWindow.Dispose();
                    _isFirst = false;
                    element.ShowCover();
                    _playState = PlayState.Playing;
                }
                else
                {
                    GComponent noAdWindow = UIPackage.CreateObject("Main", "无法加载广告窗口").asCom;
                    Tools.SetComponentFullScreen(noAdWindow);
                    adWindow.Dispose();
                    GRoot.inst.AddChild(noAdWindow);
                    noAdWindow.GetChild("btnOk").onClick.Add(() =>
                   {
                       noAdWindow.Dispose();
                       ShowLostWindows();
                   });
                }
            };
            adWindow.GetChild("btnClose").onClick.Add(() =>
            {
                ShowLostWindows();
                adWindow.Dispose();
            });

            // The full-screen ad is used when IsOfficial returns true, and the video ad otherwise;
            // both report their result through ShowAdResult.
            adWindow.GetChild("btnAd").onClick.Add(() =>
            {
                if (Admanager.Instance.IsOfficial())
                {
                    Admanager.Instance.ShowFullScreenAd(
                        (bool adIsReady) =>
                        {
                          ShowAdResult(adIsReady);
                        });
                }
                else
                {
                    Admanager.Instance.ShowVideoAd(
                        (bool adIsReady) =>
                        {
                          ShowAdResult(adIsReady);
                        });
                }

                
            });
            GRoot.inst.AddChild(adWindow);

        }
        else
        {
            ShowLostWindows();
        }

    }

    /// <summary>
    /// "Again" calls GameRestart on the same board; "Home" tears down every root child.
    /// </summary>
    private void ShowLostWindows()
    {
        GComponent lostWindow = UIPackage.CreateObject("Main", "经典失败窗口").asCom;
        lostWindow.GetChild("btnHome").onClick.Add(() =>
        {
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            GameStart.Instance.ShowHome();
        });
        lostWindow.GetChild("btnAgain").onClick.Add(() =>
        {

            lostWindow.Dispose();
            this.GameRestart();

        });
        Tools.SetComponentFullScreen(lostWindow);
        GRoot.inst.AddChild(lostWindow);
    }

    IEnumerator GameWin()
    {
        this._playState = PlayState.Win;
        yield return new WaitForSeconds(0.5f);
        // The mines are revealed over about two seconds in total: 10 mines give a 0.2 s gap each,
        // and 721 give about 0.003 s.
        float time = 2 / (float)_totalMineNum;
        for (var i = 0; i < _row; i++)
        {
            for (var j = 0; j < _column; j++)
            {
                if (Elements[i, j].IsMine)
                {
                    Elements[i, j].ShowMine(MineState.Displayed);
                    yield return new WaitForSeconds(time);
                }
            }
        }
        yield return new WaitForSeconds(0.5f);
        GComponent winWindow = UIPackage.CreateObject("Main", "经典成功窗口").asCom;
        winWindow.GetChild("btnGoHome").onClick.Add(()=>
        {
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            GameStart.Instance.ShowHome();

        });
        Player player = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + this.GameType];
        // Times are stored in hundredths of a second: 83.456 s becomes 8345.
        winWindow.GetChild("n4").text = Tools.FormatPercentSeconds((int)(TimeUsed*100));
        winWindow.GetChild("n5").text = Tools.FormatPercentSeconds(player.Score);
        // A score of 0 means there is no record yet. Otherwise a smaller value is better, so a new
        // record is saved locally as "Name:Score" and sent on through Tools.SendScore.
        if (player.Score == 0|| player.Score> (int)(TimeUsed * 100))
        {
            GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/hightscore"));
            winWindow.GetChild("n12").text = winWindow.GetChild("n4").text;
            winWindow.GetController("c1").SetSelectedIndex(1);
            player.Score = (int)(TimeUsed * 100);
            PlayerPrefs.SetString(GameStart.RecordPrefix + this.GameType,player.Name+":"+player.Score);
            Tools.SendScore(player.Score, GameStart.RecordPrefix + this.GameType);

        }
        Tools.SetComponentFullScreen(winWindow);
        GRoot.inst.AddChild(winWindow);
    }


    /// <summary>
    /// Sets the grid size and mine count for each mode. LeftMineNum is assigned here so that its
    /// label shows the full count before any clicks.
    /// </summary>
    void InitParam()
    {
        switch (this.GameType)
        {
            case GameType.Simple:
                _row = 9;
                _column = 9;
                _totalMineNum = 10;
                LeftMineNum = _totalMineNum;
                break;
            case GameType.Middle:
                _row = 16;
                _column = 16;
                _totalMineNum = 40;
                LeftMineNum = _totalMineNum;

                break;
            case GameType.Hard:
                _row = 30;
                _column = 30;
                _totalMineNum = 168;
                LeftMineNum = _totalMineNum;
                break;
            case GameType.NightMare:
                _row = 59;
                _column = 59;
                _totalMineNum = 721;
                LeftMineNum = _totalMineNum;
                break;
        }
    }
    /// <summary>
    /// 指定位置是否是地雷
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    public bool IsMineAt(int row, int column)
    {
        // Cells outside the grid count as not being mines, so edge and corner cells simply have
        // fewer real neighbours.
        if (row >= 0 && column >= 0 && row < _row && column < _column)
        {
            return Elements[row, column].IsMine;
        }

        return false;

    }
    /// <summary>
    /// 指定位置是否在界内
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    public bool IsLegalPos(int row, int column)
    {
        if (row >= 0 && column >= 0 && row < _row && column < _column)
        {
            return true;
        }

        return false;

    }
    /// <summary>
    /// 地雷附近是否有地雷
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    public int GetNeighbourMineCount(int row, int column)
    {
        // Counts the eight surrounding cells. Corner (0,0), for example, has only three in bounds:
        // (0,1), (1,0) and (1,1).
        var count = 0;
        if (IsMineAt(row, column + 1)) count++;
        if (IsMineAt(row + 1, column + 1)) count++;
        if (IsMineAt(row + 1, column)) count++;
        if (IsMineAt(row + 1, column - 1)) count++;
        if (IsMineAt(row, column - 1)) count++;
        if (IsMineAt(row - 1, column - 1)) count++;
        if (IsMineAt(row - 1, column)) count++;
        if (IsMineAt(row - 1, column + 1)) count++;
        return count;
    }
    /// <summary>
    /// 递归遍历四周的ELEMENT,计算显示数字
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <param name="visitFlag"></param>
    public void FloodFillUncover(int row, int column, int visitFlag, bool skipDisplayed = true)
    {
        // Stops at cells that are out of bounds, already shown (except on the first call), already
        // visited in this fill, or mines. Only cells with zero adjacent mines spread to all eight
        // neighbours, so a click on a 0 opens the connected region of zeros plus its numbered
        // border.
        if (IsLegalPos(row, column))
        {
            if (skipDisplayed && Elements[row, column].IsDisplayed)
            {
                return;
            }

            // Neighbours reach each other in both directions, so this visit mark is what stops
            // endless recursion.
            if (Elements[row, column].VisitFlag == visitFlag)
            {
                return;
            }
            if (Elements[row, column].IsMine)
            {
                return;
            }

            Elements[row, column].VisitFlag = visitFlag;

            Elements[row, column].ShowNum();
            if (Elements[row, column].ContactMines > 0)
            {
                return;
            }


            FloodFillUncover(row - 1, column + 1, visitFlag);
            FloodFillUncover(row, column + 1, visitFlag);
            FloodFillUncover(row + 1, column + 1, visitFlag);

            FloodFillUncover(row - 1, column, visitFlag);
            FloodFillUncover(row + 1, column, visitFlag);

            FloodFillUncover(row - 1, column - 1, visitFlag);
            FloodFillUncover(row, column - 1, visitFlag);
            FloodFillUncover(row + 1, column - 1, visitFlag);
        }

    }

    /// <summary>
    /// A fresh _mineCheckFlag on each call means marks left by earlier checks count as unvisited.
    /// </summary>
    bool DisplayMine(int row, int column)
    {
        _mineCheckFlag++;
        bool isDisplayed = MineIsDisplayed(row, column,_mineCheckFlag);
        if (isDisplayed)
        {
            LeftMineNum--;
            Elements[row, column].ShowMine(MineState.SafeWithFlag);
        }

        return isDisplayed;
    }
    int _mineCheckFlag;
    /// <summary>
    /// 判断当前地雷指定的元素是否都已打开
    /// </summary>
    bool MineIsDisplayed(int row, int column,int mineCheckFlag)
    {
        // A mine counts as uncovered when each of its neighbours is either shown or a mine whose
        // own neighbours pass the same check. A group of touching mines is therefore judged as a
        // whole, and the shared flag keeps the walk from revisiting cells.
        Elements[row, column].MineCheckFlag = mineCheckFlag;

        bool displayed = true;
        //checkleft top
        var currentR = row - 1;
        var currentC = column-1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        // checktop
        currentR = row - 1;
        currentC = column ;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        // check rt
        currentR = row - 1;
        currentC = column + 1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        // checkleft
        currentR = row;
        currentC = column - 1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        // checkright
        currentR = row;
        currentC = column + 1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        //check lb
        currentR = row + 1;
        currentC = column - 1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }


        // checkbotton
        currentR = row + 1;
        currentC = column;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }

        // check rb
        currentR = row + 1;
        currentC = column + 1;
        displayed = CheckMineNeighbour(currentR, currentC, mineCheckFlag);
        if (!displayed)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    ///  检查地雷周围的元素是否都已递归显示
    /// </summary>
    /// <param name="currentR"></param>
    /// <param name="currentC"></param>
    /// <param name="mineCheckFlag"></param>
    /// <returns></returns>
    private bool CheckMineNeighbour(int currentR, int currentC, int mineCheckFlag)
    {
        // Cells out of bounds or already visited count as passing. A hidden safe cell fails the
        // check at once. A hidden mine passes the question on to its own neighbours through
        // MineIsDisplayed.
        bool displayed = true;
        if (IsLegalPos(currentR, currentC))
        {
            if (Elements[currentR, currentC].MineCheckFlag != mineCheckFlag)
            {
                Elements[currentR, currentC].MineCheckFlag = mineCheckFlag;
                if (!Elements[currentR, currentC].IsMine && !Elements[currentR, currentC].IsDisplayed)
                {
                    return false;
                }
                if (!Elements[currentR, currentC].IsDisplayed)
                {
                    displayed = MineIsDisplayed(currentR, currentC, mineCheckFlag);
                }
            }

        }
        return displayed;
    }

    /// <summary>
    /// The stored best time for the current mode, in hundredths of a second, loaded when GameType
    /// is set.
    /// </summary>
    public int ScoreRecord { get; private set; }
    private int _totalMineNum;
    private int _row;
    private int _column;
    private int _leftMineNum;
}


/// <summary>
/// Round states shared by the clock, the click handler, the pause and focus logic, and the
/// end-of-round coroutines.
/// </summary>
public enum PlayState
{
    NotStart,
    Playing,
    Pause,
    Win,
    Lost,
    WaitPlay,
    PlayingNoFall
}
