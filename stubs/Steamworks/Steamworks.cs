// Stand-in for Steamworks.NET and the Steam client and service: the signed-in user, leaderboards and
// achievements, kept in memory; every call result is answered at once from what was uploaded or set.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Steamworks
{
    public struct CSteamID
    {
        public ulong m_SteamID;
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public int m_nScore;
        public byte m_bScoreChanged;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal,
        k_ELeaderboardDataRequestGlobalAroundUser,
        k_ELeaderboardDataRequestFriends
    }

    public class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        /// <summary>The stand-in's calls are answered at once, so the handler runs here.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func)
        {
            func((T)SteamUserStats.Results[hAPICall.m_SteamAPICall], false);
        }
    }

    public static class SteamFriends
    {
        internal static readonly List<string> Users = new List<string> { Environment.UserName };
        internal static ulong CurrentUser = 1;

        /// <summary>Stand-in only: signs in as the user of that name, as a second player would.</summary>
        public static void SignIn(string personaName)
        {
            if (!Users.Contains(personaName))
            {
                Users.Add(personaName);
            }
            CurrentUser = (ulong)Users.IndexOf(personaName) + 1;
        }

        public static string GetPersonaName() => Users[(int)CurrentUser - 1];

        public static string GetFriendPersonaName(CSteamID steamIDFriend) => Users[(int)steamIDFriend.m_SteamID - 1];
    }

    public static class SteamUserStats
    {
        internal static readonly Dictionary<ulong, object> Results = new Dictionary<ulong, object>();
        private static readonly List<string> BoardNames = new List<string>();
        private static readonly List<Dictionary<ulong, int>> Boards = new List<Dictionary<ulong, int>>();
        private static readonly List<List<LeaderboardEntry_t>> Downloads = new List<List<LeaderboardEntry_t>>();
        private static readonly HashSet<(ulong, string)> Achievements = new HashSet<(ulong, string)>();

        public static SteamAPICall_t FindLeaderboard(string pchLeaderboardName)
        {
            if (!BoardNames.Contains(pchLeaderboardName))
            {
                BoardNames.Add(pchLeaderboardName);
                Boards.Add(new Dictionary<ulong, int>());
            }
            var board = new SteamLeaderboard_t { m_SteamLeaderboard = (ulong)BoardNames.IndexOf(pchLeaderboardName) + 1 };
            return Answer(new LeaderboardFindResult_t { m_hSteamLeaderboard = board, m_bLeaderboardFound = 1 });
        }

        /// <summary>Keeps the user's best (lowest) time, and says whether it changed.</summary>
        public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount)
        {
            var scores = Boards[(int)hSteamLeaderboard.m_SteamLeaderboard - 1];
            var changed = !scores.TryGetValue(SteamFriends.CurrentUser, out var best) || nScore < best;
            if (changed)
            {
                scores[SteamFriends.CurrentUser] = nScore;
            }
            return Answer(new LeaderboardScoreUploaded_t { m_nScore = nScore, m_bScoreChanged = (byte)(changed ? 1 : 0) });
        }

        /// <summary>Global: ranks start to end; around the user: the user's rank plus start to plus end; friends: the user alone.</summary>
        public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd)
        {
            var ranked = Boards[(int)hSteamLeaderboard.m_SteamLeaderboard - 1].OrderBy(e => e.Value).Select((e, i) => new LeaderboardEntry_t
            {
                m_steamIDUser = new CSteamID { m_SteamID = e.Key },
                m_nGlobalRank = i + 1,
                m_nScore = e.Value
            }).ToList();
            var user = ranked.Where(e => e.m_steamIDUser.m_SteamID == SteamFriends.CurrentUser).ToList();
            var userRank = user.Count > 0 ? user[0].m_nGlobalRank : int.MinValue / 2;
            var entries = eLeaderboardDataRequest switch
            {
                ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal => ranked.Where(e => e.m_nGlobalRank >= nRangeStart && e.m_nGlobalRank <= nRangeEnd).ToList(),
                ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser => ranked.Where(e => e.m_nGlobalRank >= userRank + nRangeStart && e.m_nGlobalRank <= userRank + nRangeEnd).ToList(),
                _ => user
            };
            Downloads.Add(entries);
            var handle = new SteamLeaderboardEntries_t { m_SteamLeaderboardEntries = (ulong)Downloads.Count };
            return Answer(new LeaderboardScoresDownloaded_t { m_hSteamLeaderboardEntries = handle, m_cEntryCount = entries.Count });
        }

        public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax)
        {
            var entries = Downloads[(int)hSteamLeaderboardEntries.m_SteamLeaderboardEntries - 1];
            pLeaderboardEntry = index < entries.Count ? entries[index] : default;
            return index < entries.Count;
        }

        public static bool SetAchievement(string pchName)
        {
            Achievements.Add((SteamFriends.CurrentUser, pchName));
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = Achievements.Contains((SteamFriends.CurrentUser, pchName));
            return true;
        }

        /// <summary>The stand-in keeps what is set at once, so there is nothing left to send.</summary>
        public static bool StoreStats() => true;

        private static SteamAPICall_t Answer(object result)
        {
            var call = new SteamAPICall_t { m_SteamAPICall = (ulong)Results.Count + 1 };
            Results[call.m_SteamAPICall] = result;
            return call;
        }
    }
}
