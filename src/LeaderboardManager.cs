/*
 * Connects the game to Steam leaderboards through Steamworks call results. Start requests handles
 * for an any-percent board and a 100-percent board. Their callbacks store each handle and mark
 * that board ready. UpdateScore uploads a time to the matching board, and its callback notifies
 * LeaderboardUI. GetLeaderBoardData downloads entries for one of six views, and a per-view
 * callback passes the parsed rows to LeaderboardUI.FillLeaderboard, tagged with that view.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
    /// <summary>
    /// Filled in by the find callbacks; usable only once the matching s_initialized flag is true.
    /// </summary>
    private SteamLeaderboard_t s_currentLeaderboard100;
    private SteamLeaderboard_t s_currentLeaderboardAny;
    private bool s_initialized100;
    private bool s_initializedAny;
    private const String NAME_ANY_PERCENT = "SpeedrunAnyPercent2";
    private const String NAME_100_PERCENT = "SpeedrunHundredPercent";

    /// <summary>
    /// Each view pairs a scope (global, around the user, friends) with a category; the category
    /// alone decides which board handle is used.
    /// </summary>
    public enum LeaderboardType
    {
        GlobalAny,
        LocalAny,
        FriendsAny,
        Global100,
        Local100,
        Friends100
    };
    
    public struct LeaderboardData
    {
        public string username;
        public int rank;
        public int score;
    }

    private LeaderboardUI _leaderboardUi;
    /// <summary>
    /// Rebuilt on every download, so it holds only the latest result.
    /// </summary>
    private List<LeaderboardData> LeaderboardDataset;
    
    /// <summary>
    /// Separate CallResult objects per board and operation keep any-percent and 100-percent
    /// requests from sharing one pending call.
    /// </summary>
    private Steamworks.CallResult<LeaderboardFindResult_t> m_findResult100 = new Steamworks.CallResult<LeaderboardFindResult_t>();
    private Steamworks.CallResult<LeaderboardFindResult_t> m_findResultAny = new Steamworks.CallResult<LeaderboardFindResult_t>();
    
    private Steamworks.CallResult<LeaderboardScoreUploaded_t> m_uploadResult100 = new Steamworks.CallResult<LeaderboardScoreUploaded_t>();
    private Steamworks.CallResult<LeaderboardScoreUploaded_t> m_uploadResultAny = new Steamworks.CallResult<LeaderboardScoreUploaded_t>();

    private Steamworks.CallResult<LeaderboardScoresDownloaded_t> m_downloadResult100 = new Steamworks.CallResult<LeaderboardScoresDownloaded_t>();
    private Steamworks.CallResult<LeaderboardScoresDownloaded_t> m_downloadResultAny = new Steamworks.CallResult<LeaderboardScoresDownloaded_t>();

    public void UpdateScore(int time, LeaderboardType type)
    {
        // Uploads are dropped without notice until the matching board has been found; nothing is
        // queued.
        if (type is LeaderboardType.GlobalAny or LeaderboardType.LocalAny or LeaderboardType.FriendsAny)
        {
            if (!s_initializedAny) return;
        }
        else if (type is LeaderboardType.Global100 or LeaderboardType.Local100 or LeaderboardType.Friends100)
        {
            if (!s_initialized100) return;
        }

        // Any-percent is the default; only the three 100 views switch to the 100-percent handle.
        var leaderboard = s_currentLeaderboardAny;

        if (type is LeaderboardType.Global100 or LeaderboardType.Local100 or LeaderboardType.Friends100)
        {
           leaderboard = s_currentLeaderboard100; 
        }
        
        // KeepBest makes Steam keep the user's better score rather than overwrite it; no extra
        // detail values are attached (null, 0).
        var handle = SteamUserStats.UploadLeaderboardScore(leaderboard, 
            ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, time, null, 0);
        if (type is LeaderboardType.GlobalAny or LeaderboardType.LocalAny or LeaderboardType.FriendsAny)
        {
            m_uploadResultAny.Set(handle, OnLeaderboardUploadResult);
        }
        else if(type is LeaderboardType.Global100 or LeaderboardType.Local100 or LeaderboardType.Friends100)
        {
            m_uploadResult100.Set(handle, OnLeaderboardUploadResult);
        }
    }

    void Start()
    {
        _leaderboardUi = GetComponent<LeaderboardUI>();

        var handleAny = SteamUserStats.FindLeaderboard(NAME_ANY_PERCENT);
        m_findResultAny.Set(handleAny, OnLeaderboardFindResultAny);
        
        var handle100 = SteamUserStats.FindLeaderboard(NAME_100_PERCENT);
        m_findResult100.Set(handle100, OnLeaderboardFindResult100);
    }

    void Update()
    {
        
    }

    private void OnLeaderboardFindResultAny(LeaderboardFindResult_t pCallback, bool failure)
    {
        // The handle is stored and the board marked ready whatever failure and m_bLeaderboardFound
        // say; both are only logged.
        Debug.Log($"Steam Leaderboard Find: Did it fail? {failure}, Found: {pCallback.m_bLeaderboardFound}, leaderboardID: {pCallback.m_hSteamLeaderboard.m_SteamLeaderboard}");
        s_currentLeaderboardAny = pCallback.m_hSteamLeaderboard;
        s_initializedAny = true;
    }
    
    private void OnLeaderboardFindResult100(LeaderboardFindResult_t pCallback, bool failure)
    {
        Debug.Log($"Steam Leaderboard Find: Did it fail? {failure}, Found: {pCallback.m_bLeaderboardFound}, leaderboardID: {pCallback.m_hSteamLeaderboard.m_SteamLeaderboard}");
        s_currentLeaderboard100 = pCallback.m_hSteamLeaderboard;
        s_initialized100 = true;
    }

    private void OnLeaderboardUploadResult(LeaderboardScoreUploaded_t pCallback, bool failure)
    {
        Debug.Log($"Steam Leaderboard Upload: Did it fail? {failure}, Score: {pCallback.m_nScore}, HasChanged: {pCallback.m_bScoreChanged}");

        // Called on failure too, so the UI moves on to credits either way.
        _leaderboardUi.OnScoreUploaded();

    }

    public void GetLeaderBoardData(LeaderboardType type, ELeaderboardDataRequest requestType = ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, int entries = 10)
    {
        var leaderboard = s_currentLeaderboardAny;

        if (type is LeaderboardType.Global100 or LeaderboardType.Local100 or LeaderboardType.Friends100)
        {
            leaderboard = s_currentLeaderboard100; 
        }
        
        // Ranks 1 through entries of the global list; the switch below replaces this request for
        // local and friends views.
        SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(
            leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 1, entries);
        switch (type)
        {
            case LeaderboardType.GlobalAny:
                break;
            case LeaderboardType.LocalAny:
            case LeaderboardType.Local100:
                // The range is relative to the player's own entry: entries 10 asks for -5 to +5,
                // eleven rows; entries 9 gives -4 to +4, nine rows.
                handle = SteamUserStats.DownloadLeaderboardEntries(
                    leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, -(entries/ 2), entries / 2);
                break;
            case LeaderboardType.FriendsAny:
            case LeaderboardType.Friends100:
                handle = SteamUserStats.DownloadLeaderboardEntries(
                leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, 1, entries);
                break;
        }
        // A CallResult callback gets only the result and failure flag, so each view has its own
        // wrapper that adds the view type for the UI.
        switch (type)
        {
            case LeaderboardType.GlobalAny:
                m_downloadResultAny.Set(handle, OnLeaderboardDownloadResultGlobalAny);
                break;
            case LeaderboardType.LocalAny:
                m_downloadResultAny.Set(handle, OnLeaderboardDownloadResultLocalAny);
                break;
            case LeaderboardType.FriendsAny:
                m_downloadResultAny.Set(handle, OnLeaderboardDownloadResultFriendsAny);
                break;
            case LeaderboardType.Global100:
                m_downloadResult100.Set(handle, OnLeaderboardDownloadResultGlobal100);
                break;
            case LeaderboardType.Local100:
                m_downloadResult100.Set(handle, OnLeaderboardDownloadResultLocal100);
                break;
            case LeaderboardType.Friends100:
                m_downloadResult100.Set(handle, OnLeaderboardDownloadResultFriends100);
                break;
        }
    }

    private void OnLeaderboardDownloadResultGlobalAny(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.GlobalAny);
    }
    private void OnLeaderboardDownloadResultGlobal100(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.Global100);
    }
    private void OnLeaderboardDownloadResultLocalAny(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.LocalAny);
    }
    private void OnLeaderboardDownloadResultLocal100(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.Local100);
    }
    private void OnLeaderboardDownloadResultFriendsAny(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.FriendsAny);
    }
    private void OnLeaderboardDownloadResultFriends100(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        OnLeaderboardDownloadResult(pCallback, failure, LeaderboardType.Friends100);
    }

    private void OnLeaderboardDownloadResult(LeaderboardScoresDownloaded_t pCallback, bool failure, LeaderboardType type)
    {
        Debug.Log($"Steam Leaderboard Download: Did it fail? {failure}, Result - {pCallback.m_hSteamLeaderboardEntries}");

        // Each entry is read by index from the downloaded handle, with no detail values requested
        // (null, 0).
        LeaderboardDataset = new List<LeaderboardData>();
        int i;
        LeaderboardEntry_t leaderboardEntry;
        for (i = 0; i < pCallback.m_cEntryCount; i++) {
            SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out leaderboardEntry, null, 0);

            LeaderboardData data;
            data.username = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);
            // m_nGlobalRank is used for every view, so local and friends rows show global
            // positions rather than positions within the list.
            data.rank = leaderboardEntry.m_nGlobalRank;
            data.score = leaderboardEntry.m_nScore;
            
            LeaderboardDataset.Add(data);
            Debug.Log($"User: {data.username} - Score: {data.score} - Rank: {data.rank}");
        }
        
        // Called on every result, including failures, with an empty list when no entries came
        // back.
        _leaderboardUi.FillLeaderboard(LeaderboardDataset, type);
    }
}
