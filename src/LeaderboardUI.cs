/*
 * Runs a leaderboard panel that opens on credits and lets the player step through leaderboard
 * views with the horizontal axis. UploadScore sends the run time and then shows credits. When
 * OnScoreUploaded is called, cycling is turned on. Left and right move round a ring of four states
 * per category: credits, global, local, friends. Each leaderboard step asks LeaderboardManager for
 * data, and the reply arrives in FillLeaderboard, which sets the title, the current state and the
 * rows. _busy blocks new steps until a reply or the credits screen clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardUI : MonoBehaviour
{
    public enum LeaderboardState
    {
        CreditsAny, GlobalAny, LocalAny, FriendsAny,
        Credits100, Global100, Local100, Friends100
    }
    
    [SerializeField] private Text[] _rankingTexts;
    [SerializeField] private Text[] _scoreTexts;
    [SerializeField] private Text[] _nameTexts;

    [SerializeField] private Text _title;
    [SerializeField] private GameObject _creditsObject;
    private LeaderboardManager _leaderboardManager;

    /// <summary>
    /// The state cycling starts from; it changes only when credits are shown with setHundredPercent
    /// or when FillLeaderboard receives data, not when a request is sent.
    /// </summary>
    private LeaderboardState _type;
    private bool _credits;
    private bool _busy;
    private bool _inputLocked;
    private bool _scoreLoaded;

    private GameManager _gameManager;

    void Start()
    {
        _leaderboardManager = GetComponent<LeaderboardManager>();
        // Starts locked so a stick already held doesn't cycle at once; Update unlocks only after
        // the axis returns to centre.
        _inputLocked = true;
        _gameManager = GameManager.instance;
        Init();
    }

    private void Update()
    {
        if (!_scoreLoaded) return;
        
        // The axis must pass back inside -0.5 to 0.5 before another step, so holding a direction
        // moves only once.
        if (U.GetAxis(AxisType.HORIZONTAL).Abs() < 0.5f)
        {
            _inputLocked = false;
        }
        
        if (_busy || _inputLocked) return;

        if (U.GetAxis(AxisType.HORIZONTAL) < -0.5f)
        {
            CycleLeaderboards(-1);
        }
        else if (U.GetAxis(AxisType.HORIZONTAL) > 0.5f)
        {
            CycleLeaderboards(1);
        }
    }
    
    private void Init()
    {
        _title.text = "";
        _creditsObject.SetActive(false);
        
        ResetLeaderboardUI();
    }

    /// <summary>
    /// i is +1 for right, -1 for left. Right goes credits, global, local, friends, then back to
    /// credits. Example: GlobalAny with -1 shows credits at once, while LocalAny with -1 loads
    /// GlobalAny and waits for its reply.
    /// </summary>
    private void CycleLeaderboards(int i)
    {
        _inputLocked = true;
        _busy = true;
        _creditsObject.SetActive(false);

        switch (_type)
        {
            case LeaderboardState.CreditsAny:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.GlobalAny);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.FriendsAny);
                }
                break;
            case LeaderboardState.GlobalAny:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.LocalAny);
                }
                else
                {
                    ShowCredits(true);
                }
                break;
            case LeaderboardState.LocalAny:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.FriendsAny);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.GlobalAny);
                }
                break;
            case LeaderboardState.FriendsAny:
                if (i == 1)
                {
                    ShowCredits(true);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.LocalAny);
                }
                break;
            case LeaderboardState.Credits100:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Global100);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Friends100);
                }
                break;
            case LeaderboardState.Global100:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Local100);
                }
                else
                {
                    // Credits keep the category so the next step stays in the same ring: (true,
                    // true) gives Credits100.
                    ShowCredits(true, true);
                }
                break;
            case LeaderboardState.Local100:
                if (i == 1)
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Friends100);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Global100);
                }
                break;
            case LeaderboardState.Friends100:
                if (i == 1)
                {
                    ShowCredits(true, true);
                }
                else
                {
                    LoadScores(LeaderboardManager.LeaderboardType.Local100);
                }
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    private void ShowCredits(bool setHundredPercent, bool hundredPercent = false)
    {
        ResetLeaderboardUI();
        // The arrows appear only once an upload reply has arrived, which is when cycling becomes
        // possible.
        _title.text = _scoreLoaded ? "< CREDITS >" : "CREDITS";
        _credits = true;
        _busy = false;
        _creditsObject.SetActive(true);

        // OnScoreUploaded passes false, so _type keeps the category UploadScore set.
        if (setHundredPercent)
        {
            _type = hundredPercent ? LeaderboardState.Credits100 : LeaderboardState.CreditsAny;
        }
    }

    public void UploadScore(long score, bool hundredPercent)
    {
        // Practice runs, or a call while another is in flight, upload nothing and leave the panel
        // unchanged.
        if (_gameManager.PracticeMode) return;
        if (_busy) return;
        _busy = true;

        // In debug mode no score is sent, but credits still show with the category set.
        if (!Settings.instance.Debug)
        {
            // The Local view type only picks which board gets the upload; the upload is the same
            // for every scope.
            _leaderboardManager.UpdateScore(
                score.Int32SafeValue(), 
                hundredPercent ? LeaderboardManager.LeaderboardType.Local100 : LeaderboardManager.LeaderboardType.LocalAny);
        }
        

        ShowCredits(true, hundredPercent);
    }

    public void LoadScores(LeaderboardManager.LeaderboardType type)
    {
        ResetLeaderboardUI();
        // When reached from CycleLeaderboards, _busy stays true until FillLeaderboard runs, so
        // input is ignored while LOADING shows.
        _title.text = "LOADING";
        _leaderboardManager.GetLeaderBoardData(type);
    }

    public void OnScoreUploaded()
    {
        _scoreLoaded = true;
        ShowCredits(false);
    }
    
    public void FillLeaderboard(List<LeaderboardManager.LeaderboardData> dataList, LeaderboardManager.LeaderboardType type)
    {
        switch (type)
        {
            case LeaderboardManager.LeaderboardType.GlobalAny:
                _title.text = "< GLOBAL >";
                _type = LeaderboardState.GlobalAny;   
                break;
            case LeaderboardManager.LeaderboardType.LocalAny:
                _title.text = "< LOCAL >";
                _type = LeaderboardState.LocalAny;   
                break;
            case LeaderboardManager.LeaderboardType.FriendsAny:
                _title.text = "< FRIENDS >";
                _type = LeaderboardState.FriendsAny;   
                break;
            case LeaderboardManager.LeaderboardType.Global100:
                _title.text = "< GLOBAL 100% >";
                _type = LeaderboardState.Global100;   
                break;
            case LeaderboardManager.LeaderboardType.Local100:
                _title.text = "< LOCAL 100% >";
                _type = LeaderboardState.Local100;   
                break;
            case LeaderboardManager.LeaderboardType.Friends100:
                _title.text = "< FRIENDS 100% >";
                _type = LeaderboardState.Friends100;   
                break;
        }
        
        // Rows beyond the text slot count are dropped, and slots beyond the data stay blank from
        // the reset in LoadScores.
        for (int i = 0; i < dataList.Count && i < _rankingTexts.Length; i++)
        {
            _rankingTexts[i].text = dataList[i].rank.ToString() + ".";
            _scoreTexts[i].text = U.HumanReadableMilliseconds(dataList[i].score);
            _nameTexts[i].text = dataList[i].username;

        }

        // Clearing _busy here is what lets the next cycle step through.
        _busy = false;
    }

    private void ResetLeaderboardUI()
    {
        // Loops by the _rankingTexts length, so the score and name arrays need at least as many
        // entries.
        for (int i = 0; i < _rankingTexts.Length; i++)
        {
            _rankingTexts[i].text = "";
            _scoreTexts[i].text = "";
            _nameTexts[i].text = "";
        }
    }
}
