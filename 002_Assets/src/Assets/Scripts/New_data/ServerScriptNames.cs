/*
 * Builds the relative script paths the client requests on the server. Each path joins the prefix
 * v, a folder, a short script name and the .php extension, so with the empty prefix Core_Sync is
 * "core/sync.php". All paths are computed once, when the class is first used. Most endpoints sit
 * under core/, while the four account-reset paths used by the test dialog sit under api/.
 */
using UnityEngine;

public static class ServerScripts
{
    /// <summary>
    /// v and ext must stay above the path fields because static initializers run in text order; a
    /// path built earlier would see null and lose its prefix and .php ending. Because the paths are
    /// built once, assigning v later does not change them.
    /// </summary>
    private static string v = "";
    private static readonly string ext = ".php";

    // Common
    public static readonly string S3DlUrl = v + "common/s3dlurl" + ext;
    /// <summary>
    /// Status lies directly under the prefix, with no folder.
    /// </summary>
    public static readonly string Status = v + "stat" + ext;

    // Core
    public static readonly string Core_Sync = v + "core/sync" + ext;
    /// <summary>
    /// Field names and script names differ in form (Core_Login is "core/logn.php"), so find an
    /// endpoint by its field, not by guessing the file.
    /// </summary>
    public static readonly string Core_TrustedDevicesCheck = v + "core/dck" + ext;
    public static readonly string Core_Regis = v + "core/reg" + ext;
    public static readonly string Core_Login = v + "core/logn" + ext;
    public static readonly string Core_Logout = v + "core/logt" + ext;
    public static readonly string Core_FacebookLogin = v + "core/fbli" + ext;
    public static readonly string Core_ProductPurchase = v + "core/pby" + ext;
    public static readonly string Core_ProductPlayRequest = v + "core/ppy" + ext;
    public static readonly string Core_AccountPlaysQuery = v + "core/apqy" + ext;
    public static readonly string Core_AccountDailyLoginQuery = v + "core/adqy" + ext;
    public static readonly string Core_DailyCheckIn = v + "core/dlck" + ext;
    public static readonly string Core_DailyCheckInNew = v + "core/dlrw" + ext;
    public static readonly string Core_Redeem = v + "core/redm" + ext;
    public static readonly string Core_VIPRedeem = v + "core/revp" + ext;
    public static readonly string Core_GenericScan = v + "core/scn" + ext;
    public static readonly string Core_GenericQuery = v + "core/qry" + ext;
    public static readonly string Core_TopChartQuery = v + "core/tcqy" + ext;
    public static readonly string Core_ConverionQuery = v + "core/qrcv" + ext;
    public static readonly string Core_ScoreSubmit = v + "core/scsm" + ext;
    public static readonly string Core_LeaderboardQuery = v + "core/lbpd" + ext;
    public static readonly string Core_FriendsScoreQuery = v + "core/frnd" + ext;
    public static readonly string Core_FriendsLeaderboardQuery = v + "core/frlb" + ext;
    public static readonly string Core_AdRequest = v + "core/adrq" + ext;
    public static readonly string Core_AdReport = v + "core/adrp" + ext;
    public static readonly string Core_SerialSubmit = v + "core/srl" + ext;
    public static readonly string Core_Counter = v + "core/ctr" + ext;
    public static readonly string Core_CurrencyExchange = v + "core/ce" + ext;
    public static readonly string Core_RandomReward = v + "core/rdrw2" + ext;
    public static readonly string Core_DoubleReward = v + "core/dbrw" + ext;
    public static readonly string Core_AchievementComplete = v + "core/achc" + ext;
    public static readonly string Core_IncentAdReward = v + "core/adrw" + ext;
    public static readonly string Core_AppRegionMetaSync = v + "core/arms" + ext;
    public static readonly string Core_IncentAdsFree = v + "core/inav" + ext;
    public static readonly string Core_AccountIncentActivityQuery = v + "core/aiqy" + ext;
    public static readonly string Core_NotiTable = v + "core/snoti" + ext;
    public static readonly string Core_LiveCount = v + "core/lvct" + ext;
    public static readonly string Core_SongVotingRequest = v + "core/svrq" + ext;
    public static readonly string Core_SongVotingLeaderboard = v + "core/svlb" + ext;
    public static readonly string Core_SongRatingRequest = v + "core/srrq" + ext;
    public static readonly string Core_SongTopVoteRequest = v + "core/tpvs" + ext;
    public static readonly string Core_GuardianEvolve = v + "core/gev" + ext;
    public static readonly string Core_GuardianReIncubate = v + "core/gric" + ext;
    public static readonly string Core_GuardianRelease = v + "core/grl" + ext;
    public static readonly string Core_GuardianSummon = v + "core/gsm" + ext;
    public static readonly string Core_VIPExtend = v + "core/vext" + ext;
    /// <summary>
    /// The reset endpoints share the Core_ prefix but live under api/; for example,
    /// Core_VIPForceExpire is "api/resvip.php".
    /// </summary>
    public static readonly string Core_VIPForceExpire = v + "api/resvip" + ext;
    public static readonly string Core_DailyLoginReset = v + "api/resdlc" + ext;
    public static readonly string Core_IncentAdsFreeReset = v + "api/resact" + ext;
    public static readonly string Core_ThemeShopReset = v + "api/resinv" + ext;
}
