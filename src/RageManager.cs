/*
 * Runs an endless falling minesweeper mode. Two tall grids of 102 rows by 9 columns, stacked one
 * above the other, slide down a set number of pixels every 0.1 seconds. The FallDown coroutine
 * checks each row as its bottom edge passes the death bar: an unrevealed mine in that row costs a
 * life, and each passed row adds a point. Once a grid has fallen well past the bar it is moved
 * above the other grid, reset and refilled with more mines, so the two grids take turns. Clicks
 * uncover cells by flood fill, and mines whose surroundings are all uncovered get flagged. Losing
 * the last life offers one ad-funded revive before the lose window appears.
 */
using UnityEngine;
using System.Collections;
using FairyGUI;
using System.Collections.Generic;
using DG.Tweening;

public class RageManager : MonoBehaviour {
    /// <summary>
    /// Each container is 9 columns by 102 rows, and each cell is 110 pixels square.
    /// </summary>
    int _column = 9;
    int _row = 102;
    int _elementSize = 110;
    /// <summary>
    /// Holds both grids in one array of 2 × 102 rows. Rows 0–101 belong to _container1 and rows
    /// 102–203 to _container2, so code working on the second container adds an offset of _row.
    /// </summary>
    Element[,] _elements;
    GComponent _currentContainer;
    GComponent _container1;
    GComponent _container2;
    int _score;
    /// <summary>
    /// _fallSpeed is in pixels per 0.1-second tick. _fallSpeedStart is the base that swipes and
    /// ResetSpeed scale from.
    /// </summary>
    private float _fallSpeedStart = 4f;
    private float _fallSpeed = 4f;
    private int Score
    {
        set
        {
            _score = value;
            // Every hundredth point grants a life; the Life setter caps lives at 5.
            if (_score %100 == 0) {
                Life = Life + 1;
            }
            if (_txtTip.visible) {
                _txtTip.visible = false;
            }
            UI.GetChild("txtScore").text = value.ToString();
        }
        get
        {
            return _score;
        }
    }

    /// <summary>
    /// Mines not yet flagged or passed; ShowFlag rechecks only these.
    /// </summary>
    private List<Element> _liveMines = new List<Element>();
    private int _life = 5;
    private int Life
    {
        set
        {
            // Clamps to 5, then shows the first value heart icons and hides the rest.
            value = Mathf.Min(value, 5);
            if (value == 5)
            {
                UI.GetChild("HP1").alpha = 1;
                UI.GetChild("HP2").alpha = 1;
                UI.GetChild("HP3").alpha = 1;
                UI.GetChild("HP4").alpha = 1;
                UI.GetChild("HP5").alpha = 1;
                // Gaining or losing one life blinks the icon that changed. A DOTween yo-yo of four
                // loops ends where it started, so a lost icon set to 0 flashes and stays hidden,
                // while a gained icon set to 1 flashes and stays shown. Setting the same value,
                // such as 5 again at full health, blinks nothing.
                if (_life == 4)
                {
                     UI.GetChild("HP5").TweenFade(0,0.2f).SetLoops(4, LoopType.Yoyo);
                }
            }
            else if (value == 4)
            {
                UI.GetChild("HP1").alpha = 1;
                UI.GetChild("HP2").alpha = 1;
                UI.GetChild("HP3").alpha = 1;
                UI.GetChild("HP4").alpha = 1;
                UI.GetChild("HP5").alpha = 0;
                if (_life == 3)
                {
                    UI.GetChild("HP4").TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
                }
                else if (_life == 5)
                {
                    UI.GetChild("HP5").TweenFade(1, 0.2f).SetLoops(4, LoopType.Yoyo);
                } 

            }
            else if (value == 3) 
            {
                UI.GetChild("HP1").alpha = 1;
                UI.GetChild("HP2").alpha = 1;
                UI.GetChild("HP3").alpha = 1;
                UI.GetChild("HP4").alpha = 0;
                UI.GetChild("HP5").alpha = 0;                
                if (_life == 2)
                {
                    UI.GetChild("HP3").TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
                }
                else if (_life == 4)
                {
                    UI.GetChild("HP4").TweenFade(1, 0.2f).SetLoops(4, LoopType.Yoyo);
                } 
            } 
            else if (value ==2)
            {
                UI.GetChild("HP1").alpha = 1;
                UI.GetChild("HP2").alpha = 1;
                UI.GetChild("HP3").alpha = 0;
                UI.GetChild("HP4").alpha = 0;
                UI.GetChild("HP5").alpha = 0;           
                if (_life == 1)
                {
                    UI.GetChild("HP2").TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
                }
                else if (_life == 3)
                {
                    UI.GetChild("HP3").TweenFade(1, 0.2f).SetLoops(4, LoopType.Yoyo);
                } 
            } 
            else if (value == 1)
            {
                UI.GetChild("HP1").alpha = 1;
                UI.GetChild("HP2").alpha = 0;
                UI.GetChild("HP3").alpha = 0;
                UI.GetChild("HP4").alpha = 0;
                UI.GetChild("HP5").alpha = 0;    
                if (_life == 0)
                {
                    UI.GetChild("HP1").TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
                }
                else if (_life == 2)
                {
                    UI.GetChild("HP2").TweenFade(1, 0.2f).SetLoops(4, LoopType.Yoyo);
                } 
            }
            else if (value ==0) 
            {
                UI.GetChild("HP1").alpha = 0;
                UI.GetChild("HP2").alpha = 0;
                UI.GetChild("HP3").alpha = 0;
                UI.GetChild("HP4").alpha = 0;
                UI.GetChild("HP5").alpha = 0; 
                if (_life == 1)
                {
                    UI.GetChild("HP1").TweenFade(1,0.2f).SetLoops(4,LoopType.Yoyo); 
                }
                // Reaching 0 starts the loss sequence.
                StartCoroutine(GameLoss());
            }

            // _life is updated only after the branches, because they compare the new value with
            // the old one.
            _life = value;
        }
        get
        {
            return _life;
        }
    }
    public GComponent UI
    {
        get 
        {
            // Looked up lazily, on first use, from the "Game" view on the stage root.
            if (_ui == null) {
                _ui = GRoot.inst.GetChild("Game").asCom;
            }
            return _ui;
        }
    }

    private GComponent _ui;
    private PlayState _playState;
    /// <summary>
    /// Counters that hand out a fresh mark for each flood fill and each mine check, so visited
    /// cells need no clearing between passes.
    /// </summary>
    private int _visitFlag;
    private int _mineCheckFlag;
    /// <summary>
    /// Rows of each container not yet checked against the death bar, counting down from _row.
    /// FallDown takes them below zero before recycling the container.
    /// </summary>
    private int _container1ForFallRows;
    private int _container2ForFallRows;
    /// <summary>
    /// Death bar position in the map's coordinates, half a cell lower than the bar's own y.
    /// </summary>
    private float _deathPos;
    // Use this for initialization
    void Start () {
        GameStart.Instance.PlayBackMusic(false);
        GComponent map = UI.GetChild("rageContainer").asCom;
        _txtTip = UI.GetChild("txtTip");
        // The tip text is filled only until the first swipe ends, when OnEnd saves the key.
        if (!PlayerPrefs.HasKey(_rageTipKey)) {
            _txtTip.text = GameStart.Instance._languagePost == "_zh"?"向下滑动可以增加降落速度直到手指离开": "Swipe down increase falling speed until fingers leave the screen";
        }
        _swipeGesture = new SwipeGesture(map);
        _swipeGesture.onMove.Add(OnMove);
        _swipeGesture.onEnd.Add(OnEnd);

        GObject deathBar = UI.GetChild("deathBar");
        // TransformPoint converts the bar's position into map coordinates, the same space the
        // containers move in.
        _deathPos = UI.TransformPoint(deathBar.xy,map).y + _elementSize / 2;


        _container2 = UIPackage.CreateObject("Main", "container2").asCom;
        _container2.SetSize(_column * _elementSize, _row * _elementSize);
        // _container2 starts with only its bottom row on screen, at y = −(102 × 110) + 110, and
        // _container1 sits directly above it.
        _container2.xy = new Vector2(0, -_container2.height + _elementSize);
        _container1ForFallRows = _row;
        _container2ForFallRows = _row;
        map.AddChild(_container2);

        _container1 = UIPackage.CreateObject("Main", "container2").asCom;
        _container1.SetSize(_column * _elementSize, _row * _elementSize);
        _container1.xy = new Vector2(0, _container2.y - _container1.height);
        map.AddChild(_container1);

        // The containers must exist before InitElements adds cells to them, and the cells before
        // SetMines. Container1 is mined first, so it gets 40 mines and container2 gets 50.
        InitElements();
        SetMines(_container1);
        SetMines(_container2);
        _playState = PlayState.Playing;
        _currentContainer = _container2;
        StartCoroutine(FallDown());
        UI.GetChild("btnPause").onClick.Add(BtnPauseClick);
    }

    private float _moveYDelta;
    private SwipeGesture _swipeGesture;
    private int _page;
    private GObject _txtTip;
    private string _rageTipKey = "ragetip";
    void OnMove(EventContext context)
    {
        _moveYDelta += _swipeGesture.delta.y;
        // Each 30 pixels of downward swipe raise the speed by 0.8 × the base (3.2 pixels per tick)
        // and restart the count.
        if (_moveYDelta > 30) {
            _fallSpeed = _fallSpeed + _fallSpeedStart * 0.8f;
            _moveYDelta = 0;
        }
    }

    void OnEnd() 
    {
        if (_txtTip.visible) {
            _txtTip.visible = false;
        }
        if (!PlayerPrefs.HasKey(_rageTipKey)) {
            PlayerPrefs.SetString(_rageTipKey,"ok");
        }
        _moveYDelta = 0;
        // Releasing the swipe drops the boost and returns to the score-based speed.
        ResetSpeed();
    }

    void OnDestroy()
    {
        _swipeGesture.onMove.Clear();
        _swipeGesture.onEnd.Clear();
        _swipeGesture.Dispose();
    }

    void BtnPauseClick(EventContext context)
    {
        if (_playState != PlayState.Playing) {
            return;
        }
        // Pausing swaps the home banner for the larger game banner; resuming swaps back.
        Admanager.Instance.HideBannerAd(ADType.Home);
        Admanager.Instance.ShowBannerAd(ADType.Game);
        _playState = PlayState.Pause;
        ShowPauseWindow();
    }

    private void ShowPauseWindow() 
    {
        if (_playState != PlayState.Pause) 
        {
            return;
        }
        GComponent pauseWindow = UIPackage.CreateObject("Main", "暂停窗口").asCom;
        // The name lets OnApplicationFocus see that the pause window is open and keep the game
        // paused.
        pauseWindow.name = "Pause";
        Tools.SetComponentFullScreen(pauseWindow);
        GObject btnHome = pauseWindow.GetChild("btnHome");
        GObject btnGo = pauseWindow.GetChild("btnGo");
        btnHome.onClick.Add(() =>
        {
            Admanager.Instance.HideBannerAd(ADType.Game);            
            // Removes every child of the stage root, the game view included, before going home.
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

    void OnApplicationFocus(bool focus)
    {
        // Losing focus pauses only an active game. On return the game resumes only if no pause
        // window is open.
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
                if (GRoot.inst.GetChild("Pause") == null)
                {
                    _playState = PlayState.Playing;
                }
            }
        }
    }
    IEnumerator FallDown()
    {
        while (true)
        {
            if (_playState == PlayState.Playing)
            {
                _container1.y += _fallSpeed;
                _container2.y += _fallSpeed;

                // The row checks run after the 0.1-second wait, and each container steps at most
                // one row per tick.
                yield return new WaitForSeconds(0.1f);
                // A row is checked when its bottom edge passes the death line. With the count at
                // 102, the container's bottom edge (y + 102 × 110) is compared first, and then row
                // 101 is processed.
                if (_container1.y + _elementSize * _container1ForFallRows > _deathPos)
                {
                    _container1ForFallRows--;
                    if (_container1ForFallRows >= 0)
                    {
                        FallOneRow(_container1, _container1ForFallRows);
                    }
                    else if (_container1ForFallRows <= -5)
                    {
                        _container1ForFallRows = _row;
                        _container1.y = _container2.y - _container1.height;
                        ResetRowsForContainer(_container1);
                        SetMines(_container1);
                    }
                }
                if (_container2.y + _elementSize * _container2ForFallRows > _deathPos)
                {
                    _container2ForFallRows--;
                    if (_container2ForFallRows >= 0)
                    {
                        FallOneRow(_container2, _container2ForFallRows);
                    }
                    else if (_container2ForFallRows <= -5)
                    {
                        _container2ForFallRows = _row;
                        _container2.y = _container1.y - _container2.height;
                        ResetRowsForContainer(_container2);
                        SetMines(_container2);
                    }
                }
            }
            else if (_playState == PlayState.PlayingNoFall)
            {
                // After an ad revive, falling waits 5 seconds before resuming.
                yield return new WaitForSeconds(5f);
                _playState = PlayState.Playing;
            }
            else {
                // Lost and paused states wait a frame and poll again.
                yield return 1;
            }
        }
    }

    private void ResetSpeed()
    {
        // Speed grows by 10% per 102 points: with a score of 204 it is 4 × (1 + 2 × 0.1) = 4.8
        // pixels per tick.
        _fallSpeed = _fallSpeedStart * (1 + (float)Score / _row * 0.1f);
    }
    private void ResetRowsForContainer(GComponent container)
    {
        // Recycling a container also applies the current score-based speed, which drops any swipe
        // boost.
        ResetSpeed();
        int tempAdd = 0;
        if (container == _container2)
        {
            tempAdd = _row;
        }
        // Calls Reset on every cell in this container's half of _elements.
        for (int i = 0 + tempAdd; i < _row + tempAdd; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                _elements[i, j].Reset();
            }
        }
    }
    private void FallOneRow(GComponent container, int row)
    {
        int tempAdd = 0;
        if (container == _container2)
        {
            tempAdd = _row;
        }
        // Any number of unrevealed mines in one row costs only one life, and revealed mines cost
        // nothing.
        bool lost = false;
        for (int i = 0; i < _column; i++)
        {
            var element = _elements[row + tempAdd, i];
            if (element.IsMine)
            {
                if (!element.IsDisplayed)
                {
                    lost = true;
                    element.ShowMine(MineState.Explosion);
                    element.UI.TweenFade(0, 0.2f).SetLoops(4, LoopType.Yoyo);
                }

                // A passed mine leaves _liveMines so that ShowFlag no longer tests it.
                if (_liveMines.Contains(element))
                    _liveMines.Remove(element);
            }
        }
        if (lost)
        {
            GameStart.Instance.PlayClickMineSound();
            Life = Life - 1;
        }
        // The row scores a point even when it also costs a life.
        Score++;
    }
    void InitElements()
    {
        // Each cell keeps its global row (0–203) in Row, which indexes _elements, while its
        // on-screen position is local to its container.
        _elements = new Element[_row * 2, _column];
        for (int i = 0; i < _row; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                var element = new Element();
                element.Row = i;
                element.Column = j;
                element.UI = UIPackage.CreateObject("Main", "格子").asCom;
                // The cell's UI keeps a reference to its Element so OnElementClick can find it.
                element.UI.data = element;
                element.UI.onClick.Add(OnElementClick);
                _elements[i, j] = element;


                element.UI.xy = new Vector2(j * _elementSize, i * _elementSize);

                _container1.AddChild(element.UI);
            }
        }
        for (int i = 0; i < _row; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                var element = new Element();
                element.UI = UIPackage.CreateObject("Main", "格子").asCom;
                element.UI.data = element;
                element.UI.onClick.Add(OnElementClick);
                element.Row = i + _row;
                element.Column = j;
                _elements[i + _row, j] = element;

                element.UI.xy = new Vector2(j * _elementSize, i * _elementSize);

                _container2.AddChild(element.UI);
            }
        }


    }
    void SetMines(GComponent container)
    {
        // Each call raises the mine count by 10, from 40 on the first call up to at most 300.
        int num = 40 + _page * 10;
        _page++;
        num = Mathf.Min(num, 300);
        int tempAdd = 0;
        if (container == _container2)
        {
            tempAdd = _row;
        }
        int startR = 1 + tempAdd;
        // Random.Range with ints excludes the upper bound, so mines go in local rows 1–100. The
        // first and last rows of each container stay mine-free, so neighbour counts at a seam
        // never depend on which container sits next to it.
        int endR = _row - 1 + tempAdd;
        for (int i = 0; i < num; i++)
        {
            int row = UnityEngine.Random.Range(startR, endR);
            int col = UnityEngine.Random.Range(0, _column);
            if (_elements[row, col].IsMine)
            {
                // Drawing a cell that is already a mine repeats the attempt, so num distinct cells
                // become mines.
                i--;
                continue;
            }
            _elements[row, col].IsMine = true;

            _liveMines.Add(_elements[row, col]);
        }

        // Counts are computed for the whole half only after all mines are placed.
        for (int i = 0 + tempAdd; i < _row + tempAdd; i++)
        {
            for (int j = 0; j < _column; j++)
            {
                if (_elements[i, j].IsMine)
                {
                    continue;
                }
                _elements[i, j].ContactMines = GetNeighbourMineCount(i, j);
            }
        }
        // From the third call on, a refilled container arrives next to one that may already have
        // open cells. Where that neighbour's facing edge row is uncovered, the flood fill
        // continues from the new container's edge row, and any mines this encloses are flagged.
        if (_page >= 3) {
            if (tempAdd == 0) {
                bool showFlag =  false;
                for (int j = 0; j < _column; j++) {
                    if (_elements[_row , j].IsDisplayed) {
                        _visitFlag++;
                        FloodFillUncover(_row - 1, j, _visitFlag, false);
                        showFlag = true;
                    }
                }
                if (showFlag) {
                    ShowFlag();
                }

            }
            else {
                bool showFlag =  false;                                        
                for (int j = 0; j < _column; j++)
                {
                    if (_elements[0, j].IsDisplayed)
                    {
                        _visitFlag++;
                        FloodFillUncover(2*_row - 1, j, _visitFlag, false);
                        showFlag = true;
                    }
                }
                if (showFlag) {
                    ShowFlag();
                }
            }

        }
    }

    /// <summary>
    /// Counts mines among the eight neighbours in _elements order. IsMineAt returns false off the
    /// grid, so an edge cell has fewer candidates.
    /// </summary>
    public int GetNeighbourMineCount(int row, int column)
    {
        int count = 0;
        if (IsMineAt(row, column + 1))
            count++;
        if (IsMineAt(row + 1, column + 1))
            count++;
        if (IsMineAt(row + 1, column))
            count++;
        if (IsMineAt(row + 1, column - 1))
            count++;
        if (IsMineAt(row, column - 1))
            count++;
        if (IsMineAt(row - 1, column - 1))
            count++;
        if (IsMineAt(row - 1, column))
            count++;
        if (IsMineAt(row - 1, column + 1))
            count++;
        return count;
    }

    public bool IsMineAt(int row, int column)
    {

        if (row >= 0 && column >= 0 && row < 2 * _row && column < _column)
        {
            return _elements[row, column].IsMine;
        }
        return false;
    }

    void OnElementClick(EventContext context)
    {
        Element element = (context.sender as GObject).data as Element;
        if (element == null) {
            return;
        }

        if (element.IsDisplayed)
        {
            return;
        }

        // A WaitPlay state switches to Playing on the first click.
        if (_playState == PlayState.WaitPlay)
        {
            _playState = PlayState.Playing;
        }

        if (_playState != PlayState.Playing)
            return;
        GameStart.Instance.PlayClickGridSound();
        // Clicking a mine costs one life and uncovers nothing else.
        if (element.IsMine)
        {
            GameStart.Instance.PlayClickMineSound();
            element.ShowMine(MineState.Explosion);
            element.UI.TweenFade(0, 0.2f).SetLoops(4,LoopType.Yoyo);

            Life--;
            return;
        }
        element.ShowNum();
        // The clicked cell is already shown, so the fill starts with skipDisplayed false in order
        // to still spread from it.
        _visitFlag++;
        FloodFillUncover(element.Row, element.Column, _visitFlag, false);
        if (ShowFlag())
        {
            GameStart.Instance.PlayFlagSound();
        }
    }
    bool ShowFlag()
    {
        bool isShowed = false;
        // Walks backwards so that RemoveAt does not shift entries not yet visited.
        for (int i = _liveMines.Count - 1; i >= 0; i--)
        {
            if (DisplayMine(_liveMines[i].Row, _liveMines[i].Column))
            {
                _liveMines.RemoveAt(i);
                isShowed = true;
            }
        }
        return isShowed;
    }

    bool IsLegalPos(int row, int column)
    {
        if (row >= 0 && column >= 0 && row < 2 * _row && column < _column)
            return true;
        return false;
    }

    /// <summary>
    /// Each call with a fresh visitFlag uncovers one region. Mines stop the spread, numbered cells
    /// are shown but not expanded, and only zero cells recurse into their eight neighbours.
    /// Recursive calls keep the default skipDisplayed true, so cells that are already open are not
    /// re-entered.
    /// </summary>
    public void FloodFillUncover(int row, int column, int visitFlag, bool skipDisplayed = true)
    {
        if (IsLegalPos(row, column))
        {
            if (skipDisplayed && _elements[row, column].IsDisplayed)
            {
                return;
            }
            if (_elements[row, column].VisitFlag == visitFlag)
            {
                return;
            }
            if (_elements[row, column].IsMine)
            {
                return;
            }

            _elements[row, column].VisitFlag = visitFlag;
            _elements[row, column].ShowNum();
            if (_elements[row, column].ContactMines > 0)
            {
                return;
            }

            // Index order matches screen order only while _container1 is above _container2. When
            // _container2 is higher, row 0 looks up into row 203 and row 203 looks down into row
            // 0. Row 102 going up and row 101 going down become −1, which IsLegalPos rejects.
            int tempRow = row - 1;
            if (tempRow == _row - 1 && _container2.y < _container1.y)
            {
                tempRow = - 1;
            }
            else if (tempRow == -1 && _container2.y < _container1.y) {
                tempRow = 2 * _row - 1;
            }
            FloodFillUncover(tempRow, column + 1, visitFlag);
            FloodFillUncover(tempRow, column, visitFlag);
            FloodFillUncover(tempRow, column - 1, visitFlag);

            tempRow = row;
            FloodFillUncover(tempRow, column + 1, visitFlag);
            FloodFillUncover(tempRow, column - 1, visitFlag);

            tempRow = row + 1;
            if (tempRow == _row && _container2.y < _container1.y)
            {
                tempRow = - 1;
            }
            if (tempRow == 2 * _row && _container2.y < _container1.y) {
                tempRow = 0;
            }
            FloodFillUncover(tempRow, column + 1, visitFlag);
            FloodFillUncover(tempRow, column, visitFlag);
            FloodFillUncover(tempRow, column - 1, visitFlag);           

        }
    }

    /// <summary>
    /// 尝试揭开雷的面纱
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    private bool DisplayMine(int row, int column)
    {
        // A fresh mark for each check lets MineIsDisplayed walk connected mines without looping.
        _mineCheckFlag ++;
        bool isSafe = MineIsDisplayed(row, column,_mineCheckFlag);
        if (isSafe) {
            _elements[row, column].ShowMine(MineState.SafeWithFlag);
        }
        return isSafe;
    }
    /// <summary>
    /// Returns true when every neighbour of this mine is uncovered, lies off the grid, or is a mine
    /// that passes the same test; it stops at the first covered non-mine cell. A lone mine whose
    /// eight neighbours are all uncovered is flagged; if one neighbour is still covered and is not
    /// a mine, it is not.
    /// </summary>
    bool MineIsDisplayed(int row, int column,int mineCheckFlag)
    {
        _elements[row, column].MineCheckFlag = mineCheckFlag;
        bool isOk = true;
        int tempRow;
        int tempColumn;
        tempRow = row - 1;
        tempColumn = column - 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk) {
            return false;
        }
        tempRow = row - 1;
        tempColumn = column - 0;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }

        tempRow = row - 1;
        tempColumn = column + 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }

        tempRow = row - 0;
        tempColumn = column - 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }


        tempRow = row - 0 ;
        tempColumn = column + 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }

        tempRow = row + 1;
        tempColumn = column - 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }

        tempRow = row + 1;
        tempColumn = column - 0;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }


        tempRow = row + 1;
        tempColumn = column + 1;
        isOk = CheckMineNeighbour(tempRow, tempColumn, mineCheckFlag);
        if (!isOk)
        {
            return false;
        }

        return true;
    }
    bool CheckMineNeighbour(int currentR, int currentC, int mineCheckFlag)
    {
        bool isOk = true;
        if (IsLegalPos(currentR, currentC))
        {
            if (_elements[currentR, currentC].MineCheckFlag == mineCheckFlag)
            {
                return true;
            }
            // Marked before testing, so a mine reached again through another neighbour is not
            // rechecked.
            _elements[currentR, currentC].MineCheckFlag = mineCheckFlag;
            if (!_elements[currentR, currentC].IsMine)
            {
                if (!_elements[currentR, currentC].IsDisplayed)
                {
                    return false;
                }
            }
            // An uncovered neighbour passes as it is; only covered mines are walked into.
            if (!_elements[currentR, currentC].IsDisplayed)
            {
                isOk = MineIsDisplayed(currentR, currentC, mineCheckFlag);
            }

        }
        return isOk;
    }

    private bool _isFirst = true;
    /// <summary>
    /// The first loss offers a revive window; later losses go straight to the lose window.
    /// </summary>
    IEnumerator GameLoss()
    {
        _playState = PlayState.Lost;
        yield return new WaitForSeconds(0.8f);
        if (_isFirst)
        {
            GComponent adWindow = UIPackage.CreateObject("Main", "狂奔看广告窗口").asCom;
            Tools.SetComponentFullScreen(adWindow);
            // A true result restores five lives and enters PlayingNoFall, so FallDown holds for 5
            // seconds. A false result replaces the window with a notice whose OK button opens the
            // lose window.
            System.Action<bool> ShowAdResult = (adIsReady) =>
            {
                if (adIsReady)
                {
                    Life = 5;
                    adWindow.Dispose();
                    _isFirst = false;
                    _playState = PlayState.PlayingNoFall;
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
            adWindow.GetChild("btnAd").onClick.Add(() =>
            {
                // The official channel shows an interstitial, whose close always reports true.
                // Other channels use a rewarded video, which reports true only if the reward was
                // earned.
                if (  Admanager.Instance.IsOfficial()) {
                    Admanager.Instance.ShowFullScreenAd((adIsReady) =>
                    {
                        ShowAdResult(adIsReady);
                    });
                } else {
                    Admanager.Instance.ShowVideoAd((adIsReady) =>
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
    void ShowLostWindows()
    {

        GComponent loseWindow = UIPackage.CreateObject("Main", "狂奔失败窗口").asCom;
        Tools.SetComponentFullScreen(loseWindow);
        // The record is kept per game type under RecordPrefix plus Rage, and saved as
        // "name:score".
        Player rankPlayer = GameStart.Instance.RankOfPlayers[GameStart.RecordPrefix + GameType.Rage];
        int oldScore = rankPlayer.Score;
        loseWindow.GetChild("txtRecord").text = oldScore.ToString();
        loseWindow.GetChild("txtScore").text = Score.ToString();
        // Only a strictly higher score replaces the record, sets controller c1 to index 1 and
        // submits the score.
        if (Score > oldScore)
        {
            GRoot.inst.PlayOneShotSound(Resources.Load<AudioClip>("Sound/hightscore"));
            loseWindow.GetChild("n12").text = Score.ToString();
            loseWindow.GetController("c1").SetSelectedIndex(1);
            rankPlayer.Score = Score;
            PlayerPrefs.SetString(GameStart.RecordPrefix + GameType.Rage, rankPlayer.Name + ":" + rankPlayer.Score);
            Tools.SendScore(Score, GameStart.RecordPrefix + GameType.Rage);

        }



        loseWindow.GetChild("btnOk").onClick.Add(() =>
        {

            // Clears the whole stage root, game view included, before going home.
            GRoot.inst.RemoveChildren(0, GRoot.inst.numChildren - 1, true);
            GameStart.Instance.ShowHome();
        });
        GRoot.inst.AddChild(loseWindow);

    }

}
