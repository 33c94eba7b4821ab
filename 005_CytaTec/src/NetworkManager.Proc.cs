/*
 * Builds one server request per game action and declares the JSON shapes of the replies. Each
 * static request method creates an APIRequest for a "Controller/Action" path, fills its string
 * parameter map and hands it, with the caller's APIHandler, to API(). API() queues, signs and
 * sends the request, then calls the handler. None of these methods sets method, so parameters go
 * out as a GET query string, unescaped unless the method escapes them itself. The nested *Result
 * classes extend APIResultData and are read by handlers through APIResponse.GetData<T>(), so their
 * field names must match the reply's keys. GetVersionResult also selects and interprets a version
 * row.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using MsgPack.Serialization;

#region network process
public partial class NetworkManager : MonoBehaviour
{
    /// <summary>
    /// One entry of the MissionClearList arrays that many results below carry next to their main
    /// payload.
    /// </summary>
    public struct MissionClearList
    {
        public int missionId;
        public int missionType;
    }

    #region Lib Proc
    /// <summary>
    /// Fetches a game-data table by name. The caller picks the row type when it reads the reply,
    /// for example through ListGameDataResult&lt;T&gt;.
    /// </summary>
    public static void ListGameData(string tableName, APIHandler handler)
    {
        APIRequest req = new APIRequest("GameData/ListGameData");
        // tableName goes into the query and the hashed text exactly as given, with no URL
        // escaping.
        req.parameters["tableName"] = tableName;
        // No loading indicator is shown, and signature false makes _API skip the HMAC step, so no
        // signature parameter is added.
        req.showsIndicator = false;
        req.signature = false;
        API(req, handler);
    }

    /// <summary>
    /// Asks for the version table that GetVersionResult.Get and Info.Check interpret.
    /// </summary>
    public static void GetVersion(APIHandler handler)
    {
        // The object initializer runs after the APIRequest constructor has set signature to true,
        // so this request goes out unsigned.
        API(new APIRequest("GameData/GetVersion") { signature = false }, handler);
    }

    /// <summary>
    /// Logs in with a session number, ticket and device id. Along with ListGameData and GetVersion
    /// it is one of only three requests here that turn signing off.
    /// </summary>
    public static void Login2(string sNo, string authTicket, string deviceUuid, string changeDevice, int osType, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/Login2");
        req.signature = false;
        req.parameters["sNo"] = sNo;
        // The ticket and device id are escaped because GetHTTPParamsString joins raw values with
        // '&' and '=', so an unescaped '&' or '=' would split the query.
        req.parameters["authTicket"] = WWW.EscapeURL(authTicket);
        req.parameters["deviceUuid"] = WWW.EscapeURL(deviceUuid);
        // The key is added only for the exact value "Y". With null, "N" or any other text no
        // changeDevice parameter is sent at all.
        if (changeDevice != null && changeDevice.Equals("Y"))
            req.parameters["changeDevice"] = changeDevice;
        // osType is sent as its decimal text. GetAbRev reads col3 for 2 and col2 for anything
        // else.
        req.parameters["osType"] = osType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Reply of GetVersion. Get picks the row that applies to a client revision, and Info decodes
    /// that row's columns.
    /// </summary>
    public class GetVersionResult : APIResultData
    {
        /// <summary>
        /// Get sorts this array in place, so after the first call it stays ordered by id.
        /// </summary>
        public Info[] Version;

        /// <summary>
        /// Returns the row with the highest id not above revision. For ids {1,5,9}: revision 6
        /// gives row 5, revision 9 gives row 9, and revision 0 gives default(Info), whose id is 0
        /// and whose columns are null. An empty array also gives default(Info).
        /// </summary>
        public Info Get(int revision)
        {
            Info info = default(Info);
            // The early break below needs ascending ids. Array.Sort is not stable, so which of two
            // rows with the same id ends up chosen is not fixed.
            Array.Sort(Version, (a, b) => a.id.CompareTo(b.id));
            for (int i = 0; i < Version.Length; i++)
            {
                Info item = Version[i];
                // Because of the sort, every later row also has a larger id, so the scan can stop
                // here.
                if (item.id > revision)
                    break;
                // Each row that passes replaces the previous one, so the last one at or below
                // revision is kept.
                info = item;
            }
            return info;
        }

        /// <summary>
        /// One version row. col1 carries the open, maintenance or update state and a message; col2
        /// and col3 carry per-OS "version:revision" pairs.
        /// </summary>
        public struct Info
        {
            public int id;
            public string col1; // ex) "0:0" or "2:1$" 0:Open, 1:Maintenance(error text), 2:Update(url or marketUrl)
            public string col2;
            public string col3;

            /// <summary>
            /// Maps col1 to a VersionCheck and writes msg. With fewer than three ':' pieces it
            /// reads piece 0 as the code and piece 1 as the message, otherwise piece 2 and piece 3.
            /// "2:1$" gives Update with msg "1$"; "x:y:1:Down" gives Maintenance with msg "Down".
            /// </summary>
            public VersionCheck Check(int revision, out string msg)
            {
                // id 0 only occurs for the default row that Get returns when no row matched, so
                // that case starts as Obsolete and every real row starts as Maintenance.
                VersionCheck versionCheck = id == 0 ? VersionCheck.Obsolete : VersionCheck.Maintenance;
                msg = string.Empty;
                // An empty col1 opens every real row, but the default row stays Obsolete.
                if (string.IsNullOrEmpty(col1))
                {
                    if (id != 0)
                        versionCheck = VersionCheck.Open;
                }
                else
                {
                    // Only the piece right after the code becomes the message, so any further ':'
                    // in the text cuts it off.
                    string[] splits = col1.Split(':');
                    if (splits.Length > 0)
                    {
                        int val = 0, idx = 0;
                        // Three or more pieces move the code to index 2, skipping the first two
                        // pieces.
                        if (splits.Length > 2)
                            idx = 2;
                        // Codes 0, 1 and 2 map to Open, Maintenance and Update; any other number,
                        // such as 7 or -1, maps to Obsolete.
                        if (int.TryParse(splits[idx], out val))
                        {
                            if (val == 0)
                                versionCheck = VersionCheck.Open;
                            else if (val == 1)
                                versionCheck = VersionCheck.Maintenance;
                            else if (val == 2)
                                versionCheck = VersionCheck.Update;
                            else
                                versionCheck = VersionCheck.Obsolete;
                        }
                        else
                        {
                            // A code that is not a number, for example "a:b", counts as
                            // Maintenance.
                            versionCheck = VersionCheck.Maintenance;
                        }

                        // With no piece after the code, msg stays empty.
                        if (splits.Length > idx + 1)
                            msg = splits[idx + 1];
                    }
                }
                return versionCheck;
            }
            /// <summary>
            /// Reads "abVersion:revision" from col2, or from col3 when osType is 2. "12:340"
            /// returns 12 with revision 340. A null column returns 0 with revision 0.
            /// </summary>
            public int GetAbRev(int osType/*0 IOS, 2 AND*/, out int revision)
            {
                string abString = col2;
                // Any osType other than 2 reads col2.
                if (osType == 2) abString = col3;

                int abVersion = 0;
                revision = 0;
                if (abString != null)
                {
                    string[] splits = abString.Split(':');
                    if (splits.Length > 0)
                    {
                        // TryParse writes 0 on failure, so a non-numeric piece yields 0 rather
                        // than an exception.
                        int.TryParse(splits[0], out abVersion);
                        if (splits.Length > 1)
                            int.TryParse(splits[1], out revision);
                    }
                }

                return abVersion;
            }
        }

        /// <summary>
        /// Outcomes of Info.Check, from playable through forced update.
        /// </summary>
        public enum VersionCheck
        {
            Open,
            Maintenance, 
            Update,
            Obsolete,
        }
    }


    /// <summary>
    /// CurrentDate is a DateTime, so Json.NET must be able to parse the reply's date text; a date
    /// it cannot parse makes GetData fall back to an empty result.
    /// </summary>
    public class Login2Result : APIResultData
    {
        public DateTime CurrentDate;
        public UdUser UdUser;   // Upcast needed.
        public UdStamina UdStamina; // Upcast needed.
    }
    #endregion

    #region General Proc
    /// <summary>
    /// Sends a candidate name for checking. The reply's Count is read through CheckNicknameResult.
    /// </summary>
    public static void CheckNickname(string nickname, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/CheckNickname");
        // Nicknames are free text, so they are escaped to keep '&', '=' and spaces from breaking
        // the hand-built query.
        req.parameters["nickname"] = WWW.EscapeURL(nickname);
        API(req, handler);
    }

    /// <summary>
    /// Changes the stored nickname. It is escaped for the same reason as in CheckNickname.
    /// </summary>
    public static void ModifyNickname(string sNo, string nickname, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ModifyNickname");
        req.parameters["sNo"] = sNo;
        req.parameters["nickname"] = WWW.EscapeURL(nickname);
        API(req, handler);
    }

    /// <summary>
    /// Free-text comment, escaped before it enters the query and the signed text.
    /// </summary>
    public static void ModifyUserComment(string sNo, string userComment, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ModifyUserComment");
        req.parameters["sNo"] = sNo;
        req.parameters["userComment"] = WWW.EscapeURL(userComment);
        API(req, handler);
    }

    /// <summary>
    /// The unit is named by its long sequence number, sent as decimal text.
    /// </summary>
    public static void ModifyUserLeaderUnit(string sNo, long unitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ModifyUserLeaderUnit");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Both attention calls send only sNo and get UdAttention back. CheckAttention also returns an
    /// isAttention flag.
    /// </summary>
    public static void ContentAttention(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ContentAttention");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void CheckAttention(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/CheckAttention");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Sends only sNo. The reply reports the new unitInvenId, the remaining bonus currency and an
    /// updated UdUser.
    /// </summary>
    public static void UpgradeUnitInven(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/UpgradeUnitInven");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Runs without the loading indicator. The reply gives the gold added and the gold left.
    /// </summary>
    public static void CreateDefaultGold(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/CreateDefaultGold");
        req.parameters["sNo"] = sNo;
        req.showsIndicator = false;
        API(req, handler);
    }

    public static void CreateNickname(string sNo, string nickname, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/CreateNickname");
        req.parameters["sNo"] = sNo;
        req.parameters["nickname"] = WWW.EscapeURL(nickname);
        API(req, handler);
    }

    /// <summary>
    /// Runs silently. The new state is sent as an int and echoed back in
    /// ChangeStatusTutorialResult.
    /// </summary>
    public static void ChangeStatusTutorial(string sNo, int statusTutorial, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ChangeStatusTutorial");
        req.showsIndicator = false;
        req.parameters["sNo"] = sNo;
        req.parameters["statusTutorial"] = statusTutorial.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Sends a position instead of a status. The reply carries a long statusTutorial2 plus one
    /// reward item code and count.
    /// </summary>
    public static void ChangeStatusTutorial2(string sNo, int position, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/ChangeStatusTutorial2");
        req.showsIndicator = false;
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Sends only sNo; AgreeStoreResult adds no fields beyond Code, message and nonce.
    /// </summary>
    public static void AgreeStore(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/AgreeStore");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Looks up the name and rank for an sNo.
    /// </summary>
    public static void UserInfo(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("User/UserInfo");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void Log(string sNo, int seq, string message)
    {
    }

    /// <summary>
    /// Shape of the User/ResetNonce reply, read in _ResetNonceDelayed, where only Code picks the
    /// next step.
    /// </summary>
    public class ResetNonceResult : APIResultData
    {
    }

    /// <summary>
    /// Count holds the number the server returns for the checked name.
    /// </summary>
    public class CheckNicknameResult : APIResultData
    {
        public int Count;
    }

    /// <summary>
    /// These empty results still give handlers Code and message through APIResultData.
    /// </summary>
    public class ModifyNicknameResult : APIResultData
    {
    }

    public class ModifyUserLeaderUnitResult : APIResultData
    {
    }

    public class ModifyUserCommentResult : APIResultData
    {
    }

    public class ModifyUserDelegateUnitResult : APIResultData
    {
    }
    /// <summary>
    /// Both attention replies hand back the same UdAttention record.
    /// </summary>
    public class ContentAttentionResult : APIResultData
    {
        public UdAttention UdAttention;
    }

    /// <summary>
    /// isAttention arrives as a string flag, not a bool.
    /// </summary>
    public class CheckAttentionResult : APIResultData
    {
        public string isAttention;
        public UdAttention UdAttention;
    }

    /// <summary>
    /// Reply of UpgradeUnitInven: remaining bonus currency, new inventory id and user record.
    /// </summary>
    public class UpgradeUnitInvenResult : APIResultData
    {
        public long userDiaBonus;
        public long unitInvenId;
        public UdUser UdUser;
    }

    /// <summary>
    /// append is the amount just granted and remain is the new total.
    /// </summary>
    public class CreateDefaultGoldResult : APIResultData
    {
        public long appendUserGold;
        public long remainUserGold;
    }

    public class CreateNicknameResult : APIResultData
    {
    }

    public class ChangeStatusTutorialResult : APIResultData
    {
        public int statusTutorial;
    }

    /// <summary>
    /// Reply of ChangeStatusTutorial2: the progress value as a long, plus the item given for
    /// reaching this step.
    /// </summary>
    public class ChangeStatusTutorial2Result : APIResultData
    {
        public long statusTutorial2;
        public int rewardItemCode;
        public int rewardItemCount;
    }

    public class AgreeStoreResult : APIResultData
    {
    }

    /// <summary>
    /// Reply of UserInfo with just the name and rank.
    /// </summary>
    public class UserInfoResult : APIResultData
    {
        public string nickname;
        public int userRank;
    }

    #endregion

    #region Unit
    /// <summary>
    /// Sends the target unit, one material unit and a type value, all as decimal text.
    /// </summary>
    public static void GradeUpUnit(string sNo, long unitSeq, long materialUnitSeq, int type, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/GradeUpUnit");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        req.parameters["materialUnitSeq"] = materialUnitSeq.ToString();
        req.parameters["type"] = type.ToString();
        API(req, handler);
    }

    /// <summary>
    /// skillType is a string sent verbatim and unescaped.
    /// </summary>
    public static void LevelUpUnitSkill(string sNo, long unitSeq, string skillType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/LevelUpUnitSkill");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        req.parameters["skillType"] = skillType;
        API(req, handler);
    }

    /// <summary>
    /// Lists parties; the reply also carries the user record.
    /// </summary>
    public static void UserPartyList(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/UserPartyList");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Packs up to five unit numbers into one parameter value. {101,102} becomes
    /// "101&amp;unitId=102&amp;unitId=0&amp;unitId=0&amp;unitId=0", so the query reads unitSeq=101
    /// followed by four unitId keys.
    /// </summary>
    public static void ModifyUserParty(string sNo, int groupNo, long[] unitSeq, APIHandler handler)
    {
        StringBuilder unitSeqText = new StringBuilder();
        // Exactly five slots are always written: a null or short array is padded with 0, and any
        // entries past the fifth are dropped.
        for (int i = 0; i < 5; i++)
            unitSeqText.AppendFormat("{0}{1}", i == 0 ? string.Empty : "&unitId=", (unitSeq != null && unitSeq.Length > i) ? unitSeq[i] : 0L);

        APIRequest req = new APIRequest("Unit/ModifyUserParty");
        req.parameters["sNo"] = sNo;
        req.parameters["groupNo"] = groupNo.ToString();
        // The '&' pieces are inserted raw into the GET query and into the signed text alike, which
        // is how the extra unitId keys reach the server.
        req.parameters["unitSeq"] = unitSeqText.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Uses the Party controller rather than Unit, but sends only sNo.
    /// </summary>
    public static void ListParty(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Party/ListParty");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// partySeqStr is caller-formatted and sent under the key "party" without escaping.
    /// </summary>
    public static void ModifyParty(string sNo, string partySeqStr, APIHandler handler)
    {
        APIRequest req = new APIRequest("Party/ModifyParty");
        req.parameters["sNo"] = sNo;
        req.parameters["party"] = partySeqStr;
        API(req, handler);
    }

    /// <summary>
    /// sellUnitSeq is a caller-built string sent as given. The reply reports gold gained and gold
    /// left.
    /// </summary>
    public static void SellUnit(string sNo, string sellUnitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/SellUnit");
        req.parameters["sNo"] = sNo;
        req.parameters["sellUnitSeq"] = sellUnitSeq;
        API(req, handler);
    }

    /// <summary>
    /// One target unit as a long; spendUnitSeq is a caller-built string sent verbatim.
    /// </summary>
    public static void EnchantUnit(string sNo, long unitSeq, string spendUnitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/EnchantUnit");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        req.parameters["spendUnitSeq"] = spendUnitSeq;
        API(req, handler);
    }

    /// <summary>
    /// Silent unit list; the reply's UdUnit array is read through ListUnitResult.
    /// </summary>
    public static void ListUnit(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/ListUnit");
        req.showsIndicator = false;
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Runs silently. The reply lists the granted units and the leader and delegate unit numbers.
    /// </summary>
    public static void CreateDefaultUnit(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Unit/CreateDefaultUnit");
        req.showsIndicator = false;
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Removes one equipment from one unit; both numbers are sent as decimal text.
    /// </summary>
    public static void UnmountEquip(string sNo, long equipSeq, long unitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/UnmountEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        req.parameters["unitSeq"] = unitSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// dummyType is passed through as decimal text next to the unit and equipment numbers.
    /// </summary>
    public static void MountEquip(string sNo, long unitSeq, long equipSeq, int dummyType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/MountEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        req.parameters["equipSeq"] = equipSeq.ToString();
        req.parameters["dummyType"] = dummyType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// items and equips are caller-formatted strings sent unescaped.
    /// </summary>
    public static void ForceEquip(string sNo, long equipSeq, string items, string equips, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/ForceEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        req.parameters["items"] = items;
        req.parameters["equips"] = equips;
        API(req, handler);
    }

    /// <summary>
    /// Produces equipment from an equipId and a designId. The reply carries the new UdEquip, spent
    /// items and gold.
    /// </summary>
    public static void ProductEquip(string sNo, int equipId, int designId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/ProductEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipId"] = equipId.ToString();
        req.parameters["designId"] = designId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Sends only sNo; the request itself names no equipment.
    /// </summary>
    public static void SellCheckedEquip(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/SellCheckedEquip");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// udUnit and udItem are lower-camel here. Json.NET falls back to matching member names without
    /// regard to case, so keys spelled either way fill them.
    /// </summary>
    public class GradeUpUnitResult : APIResultData
    {
        public UdUnit udUnit;
        public UdItem[] udItem;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reply of LevelUpUnitSkill: the new skill level and the gold left.
    /// </summary>
    public class LevelUpUnitSkillResult : APIResultData
    {
        public UdItem udItem;
        public int skillLv;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    public class EvolutionUnitResult : APIResultData
    {
        public UdUnit UdUnit;
        public UdItem UdItem;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    public class ChangeEvolutionUnit : APIResultData
    {
        public UdUnit UdUnit;
        public UdItem[] UdItem;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reply of UserPartyList.
    /// </summary>
    public class UserPartyListResult : APIResultData
    {
        public UdUser UdUser;// Upcast needed.
        public UdParty[] UdParty;
    }

    public class ModifyUserPartyResult : APIResultData
    {
        public UdParty[] UdParty;
    }

    /// <summary>
    /// Reply of SellUnit: gold gained, gold left and the updated user record.
    /// </summary>
    public class SellUnitResult : APIResultData
    {
        public long appendUserGold;
        public long remainUserGold;
        public UdUser UdUser;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// isEnchant is a string flag; spendUnitSeq lists the units consumed as longs.
    /// </summary>
    public class EnchantUnitResult : APIResultData
    {
        public string isEnchant;
        public long[] spendUnitSeq;
        public long spendUserGold;
        public long remainUserGold;
        public UdUser UdUser;// Upcast needed.
        public UdUnit UdUnit;// Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    public class ListUnitResult : APIResultData
    {
        public UdUnit[] UdUnit;// Upcast needed.
    }

    /// <summary>
    /// Reply of CreateDefaultUnit.
    /// </summary>
    public class CreateDefaultUnitResult : APIResultData
    {
        public UdUnit[] UdUnit;
        public long userLeaderUnit;
        public long userDelegateUnit;
    }

    /// <summary>
    /// ud_equip and ud_item use underscores, so the reply keys must carry them too;
    /// case-insensitive matching does not bridge an underscore.
    /// </summary>
    public class ForceEquipResult : APIResultData
    {
        public UdEquip ud_equip;// Upcast needed.
        public UdItem[] ud_item;
        public long userGold;
        public string ForceUp;    // Y, N
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// UdEquip is the piece now mounted; currentUdEquip is a second equipment record returned
    /// alongside it.
    /// </summary>
    public class MountEquipResult : APIResultData
    {
        public UdUnit UdUnit;
        public UdEquip UdEquip;
        public UdEquip currentUdEquip; // Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Unmounting reports bonus and paid currency separately.
    /// </summary>
    public class UnmountEquipResult : APIResultData
    {
        public UdEquip UdEquip;// Upcast needed
        public long userDiaBonus;
        public long userDiaPay;
        public MissionClearList[] MissionClearList;
    }

    public class ProductEquipResult : APIResultData
    {
        public UdEquip UdEquip;
        public UdItem[] UdItem;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    public class SellCheckedEquipResult : APIResultData
    {
        public long userGold;
        public MissionClearList[] MissionClearList;
    }
    #endregion

    #region Item
    /// <summary>
    /// Item list; the reply is an array of UdItem.
    /// </summary>
    public static void ListItem(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/ListItem");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// itemid is an int, but unitSeq and itemCount are caller-built strings sent verbatim.
    /// </summary>
    public static void UseUnitPotionItem(string sNo, int itemid, string unitSeq, string itemCount, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/UseUnitPotionItem");
        req.parameters["sNo"] = sNo;
        req.parameters["itemId"] = itemid.ToString();
        req.parameters["unitSeq"] = unitSeq;
        req.parameters["itemCount"] = itemCount;
        API(req, handler);
    }

    public static void ListBoosterItem(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/ListBoosterItem");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Spends one booster item by id. The reply's CurrentDate is a DateTime.
    /// </summary>
    public static void UseBoosterItem(string sNo, int itemId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/UseBoosterItem");
        req.parameters["sNo"] = sNo;
        req.parameters["itemId"] = itemId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Both id and count are sent as decimal text. The reply gives the stack left, gold gained and
    /// gold total.
    /// </summary>
    public static void SellItem(string sNo, int itemId, int itemCount, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/SellItem");
        req.parameters["sNo"] = sNo;
        req.parameters["itemId"] = itemId.ToString();
        req.parameters["itemCount"] = itemCount.ToString();
        API(req, handler);
    }

    public class ListItemResult : APIResultData
    {
        public UdItem[] UdItem;
    }

    /// <summary>
    /// LevelUp is a string flag; UdUnit is an array because a potion can affect more than one unit.
    /// </summary>
    public class UseUnitPotionItemResult : APIResultData
    {
        public UdItem UdItem;
        public UdUnit[] UdUnit;
        public string LevelUp;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// The booster state comes with the usable booster items and the server time.
    /// </summary>
    public class ListBoosterItemResult : APIResultData
    {
        public UdBooster UdBooster; // Upcast needed.
        public UdItem[] BoosterItemList;
        public DateTime CurrentDate;
    }

    public class UseBoosterItemResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdBooster UdBooster; // Upcast needed.
        public UdItem UdItem; // Upcast needed.
    }

    /// <summary>
    /// appendUserGold is the sale value and userGold the new total.
    /// </summary>
    public class SellItemResult : APIResultData
    {
        public UdItem UdItem;
        public long appendUserGold;
        public long userGold;
        public MissionClearList[] MissionClearList;
    }
    #endregion

    #region UnitMultiPotion
    /// <summary>
    /// Unlike UseUnitPotionItem, the unit is a long while itemId and itemCount are strings sent as
    /// given, so several items can be packed by the caller.
    /// </summary>
    public static void UseUnitMultiPotionItem(string sNo, long unitSeq, string itemId, string itemCount, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/UseUnitMultiPotionItem");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        req.parameters["itemId"] = itemId;
        req.parameters["itemCount"] = itemCount;
        API(req, handler);
    }

    /// <summary>
    /// Reply of UseUnitMultiPotionItem: several item stacks, one unit and a LevelUp flag.
    /// </summary>
    public class UseUnitMultiPotionItemResult : APIResultData
    {
        public UdItem[] UdItem;
        public UdUnit UdUnit;
        public string LevelUp;
    }
    #endregion

    #region Scroll
    /// <summary>
    /// Scroll list, sent under the Item controller.
    /// </summary>
    public static void ListScroll(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Item/ListScroll");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public class ListScrollResult : APIResultData
    {
        public UdScroll[] UdScroll;
    }
    #endregion

    #region Town
    /// <summary>
    /// Town list; the reply pairs it with CurrentDate as text.
    /// </summary>
    public static void ListTown(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/ListTown");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void ListTownStructure(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/ListTownStructure");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Every town-structure call from here down sends sNo, a slot position and a structure sequence
    /// number, all as text.
    /// </summary>
    public static void CompleteBuildUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/CompleteBuildUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Starts building on the given position.
    /// </summary>
    public static void BuildUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/BuildUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// position is the slot the structure moves to.
    /// </summary>
    public static void MoveTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/MoveTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Puts the structure at that position into storage.
    /// </summary>
    public static void StorageTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/StorageTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Starts a level-up; the matching Complete/Cancel/Immediate calls below follow the same
    /// parameter layout.
    /// </summary>
    public static void LevelUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/LevelUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    public static void CompleteLevelUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/CompleteLevelUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    public static void GainResourceTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/GainResourceTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Buys by table id rather than instance number; the int structureID goes out under the key
    /// "structureId".
    /// </summary>
    public static void BuyTownStructure(string sNo, int position, int structureID, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/BuyTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureId"] = structureID.ToString();
        API(req, handler);
    }

    /// <summary>
    /// CancelBuyTownStructureResult carries nothing beyond Code, message and nonce.
    /// </summary>
    public static void CancelBuyTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/CancelBuyTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    public static void CancelLevelUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/CancelLevelUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// The Immediate variants return bonus and paid currency left, unlike the timed calls.
    /// </summary>
    public static void ImmediateLevelUpTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/ImmediateLevelUpTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    public static void ImmediateBuyTownStructure(string sNo, int position, long structureSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/ImmediateBuyTownStructure");
        req.parameters["sNo"] = sNo;
        req.parameters["position"] = position.ToString();
        req.parameters["structureSeq"] = structureSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Runs silently with only sNo; its result class is empty.
    /// </summary>
    public static void InitTownStructure(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Town/InitTownStructure");
        req.showsIndicator = false;
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// CurrentDate is a plain string here, unlike the DateTime fields elsewhere, so any date
    /// parsing is left to the handler.
    /// </summary>
    public class ListTownResult : APIResultData
    {
        public string CurrentDate;
        public UdTown[] UdTown;
    }

    /// <summary>
    /// Key is lower-camel udTownStructure; case-insensitive matching also fills it from
    /// UdTownStructure.
    /// </summary>
    public class ListTownStructureResult : APIResultData
    {
        public UdTownStructure[] udTownStructure;
    }

    public class CompleteBuildUpTownStructureResult : APIResultData
    {
        public UdTownStructure udTownStructure;
        public MissionClearList[] MissionClearList;
        public string CurrentDate;
    }

    public class BuildUpTownStructureResult : APIResultData
    {
        public string CurrentDate;
        public UdTown udTown;
        public MissionClearList[] MissionClearList;
    }

    public class CompleteLevelUpTownStructureResult : APIResultData
    {
        public UdTown udTown;
        public UdTownStructure udTownStructure;
        public MissionClearList[] MissionClearList;
        public string CurrentDate;
    }

    /// <summary>
    /// gainCount is how much was collected; UdItem carries the storage item when the resource is an
    /// item.
    /// </summary>
    public class GainResourceTownStructureResult : APIResultData
    {
        public string CurrentDate;
        public int gainCount;
        public long userGold;
        public long userDiaBonus;
        public UdTown udTown;
        public UdItem UdItem;   //item Storage Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    public class LevelUpTownStructureResult : APIResultData
    {
        public string CurrentDate;
        public long userGold;
        public UdTown udTown;
        public UdTownStructure udTownStructure;
        public UdItem[] UdItem;
    }

    public class MoveTownStructureResult : APIResultData
    {
        public string CurrentDate;
        public UdTown udTown;
    }

    /// <summary>
    /// Purchase reply covers gold and both currency kinds, since any of them may have been spent.
    /// </summary>
    public class BuyTownStructureResult : APIResultData
    {
        public long userGold;
        public long userDiaBonus;
        public long userDiaPay;
        public string CurrentDate;
        public UdTown udTown;
        public UdTownStructure udTownStructure;
        public UdItem UdItem;   //item Storage Upcast needed. 
        public MissionClearList[] MissionClearList;
    }

    public class ImmediateBuyTownStructureResult : APIResultData
    {
        public long userDiaBonus;
        public long userDiaPay;
        public UdTown udTown;
        public UdTownStructure udTownStructure;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Empty by design of the reply: a handler can only inspect Code and message.
    /// </summary>
    public class CancelBuyTownStructureResult : APIResultData
    {

    }

    public class CancelLevelUpTownStructureResult : APIResultData
    {
        public UdTown udTown;
        public UdTownStructure udTownStructure;
    }

    public class ImmediateLevelUpTownStructureResult : APIResultData
    {
        public long userDiaBonus;
        public long userDiaPay;
        public UdTown udTown;
        public UdTownStructure udTownStructure;
        public MissionClearList[] MissionClearList;
    }

    public class InitTownStructureResult : APIResultData
    {
    }
    #endregion    

    #region Quest
    /// <summary>
    /// Fetches zone, stage and quest progress in one reply.
    /// </summary>
    public static void InfoQuest(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Quest/InfoQuest");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Starts a quest with a party and an optional friend helper.
    /// </summary>
    public static void StartQuest(string sNo, int questId, int partyId, string friendSNo, int friendUnitId, int friendType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Quest/StartQuest");
        req.parameters["sNo"] = sNo;
        req.parameters["questId"] = questId.ToString();
        req.parameters["partyId"] = partyId.ToString();
        req.parameters["friendType"] = friendType.ToString();
        // friendSNo is always set, but GetHTTPParamsString drops null values, so a null friend
        // sends no friendSNo key.
        req.parameters["friendSNo"] = friendSNo;
        // friendUnitId is sent only when friendType is exactly 1; for friendType 0 or 2 the key is
        // absent.
        if (friendType == 1)
            req.parameters["friendUnitId"] = friendUnitId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// clearQuestSubId is a caller-built string sent unescaped. Kill counts go as decimal text.
    /// </summary>
    public static void ClearedQuest(string sNo, int questId, string uuid, string clearQuestSubId, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("Quest/ClearedQuest");
        req.parameters["sNo"] = sNo;
        req.parameters["questId"] = questId.ToString();
        req.parameters["uuid"] = uuid;
        req.parameters["clearQuestSubId"] = clearQuestSubId;
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Same as ClearedQuest but without clearQuestSubId.
    /// </summary>
    public static void FailedQuest(string sNo, int questId, string uuid, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("Quest/FailedQuest");
        req.parameters["sNo"] = sNo;
        req.parameters["questId"] = questId.ToString();
        req.parameters["uuid"] = uuid;
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Sends the quest id and uuid to continue that run.
    /// </summary>
    public static void ContinueQuest(string sNo, int questId, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Quest/ContinueQuest");
        req.parameters["sNo"] = sNo;
        req.parameters["questId"] = questId.ToString();
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Reply of InfoQuest.
    /// </summary>
    public class InfoQuestResult : APIResultData
    {
        public UdZone[] UdZone; // Upcast needed.
        public UdStage[] UdStage;   // Upcast needed.
        public UdQuest[] UdQuest;   // Upcast needed.
        public UdQuestSub[] UdQuestSub; // Upcast needed.
        public UdLastPlayed UdLastPlayed;   // Upcast needed.
        public UdMaxPlayed UdMaxPlayed; // Upcast needed.
    }

    /// <summary>
    /// Start reply: the new stamina, with the server time for it, and temporary quest records.
    /// </summary>
    public class StartQuestResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdStamina UdStamina; // Upcast needed.
        public UdQuestTemporary[] UdQuestTemporary; // Upcast needed.
    }

    /// <summary>
    /// Base reply for battle clears. ClearDailyDungeonResult, ClearedRaidResult, EndIntrusionResult
    /// and ClearedEventDungeonResult derive from it and inherit every field below.
    /// </summary>
    public class ClearedQuestResult : APIResultData
    {
        public UdUserRankUp UserRankUp;
        public UdUnitLevelUp[] UnitLevelUp;
        public int rewardHero;
        public string SendMail;
        /// <summary>
        /// Json.NET turns the JSON object's key text into long keys, so non-numeric keys make the
        /// whole GetData call fall back to an empty result.
        /// </summary>
        public Dictionary<long, long> rewardItem;
        public Dictionary<long, long> rewardEquip;
        public Dictionary<long, long> rewardScroll;
        public long appendGold;
        public long rewardUserGold;
        public UdUser UdUser;
        public UdItem[] UdItem;
        public UdEquip[] UdEquip;
        public UdUnit[] UdUnit;
        public UdScroll[] UdScroll;
        public UdZone[] UdZone; // Upcast needed.
        public UdStage[] UdStage;   // Upcast needed.
        public UdQuest[] UdQuest;   // Upcast needed.
        public UdQuestSub[] UdQuestSub; // Upcast needed.
        public UdLastPlayed UdLastPlayed;   // Upcast needed.
        public UdMaxPlayed UdMaxPlayed; // Upcast needed.
        public UdStamina UdStamina; // Upcast needed.
        public MissionClearList[] MissionClearList;
        public RandomBox RandomBox;
    }

    /// <summary>
    /// ContinueDia is the amount the reply quotes for continuing after a loss.
    /// </summary>
    public class FailedQuestResult : APIResultData
    {
        public int ContinueDia;
        public UdUser UdUser; // Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    public class ContinueQuestResult : APIResultData
    {
        public UdUser UdUser;// Upcast needed.
    }
    #endregion

    #region Equip
    /// <summary>
    /// Sells one equipment by sequence number; the reply gives the new gold total.
    /// </summary>
    public static void SellEquip(string sNo, long equipSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/SellEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// temperType is sent as decimal text. The reply's cost is in gold.
    /// </summary>
    public static void TemperEquip(string sNo, long equipSeq, int temperType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/TemperEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        req.parameters["temperType"] = temperType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Same parameters as TemperEquip, but the reply reports bonus and paid currency instead of
    /// gold.
    /// </summary>
    public static void RetryTemperEquip(string sNo, long equipSeq, int temperType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/RetryTemperEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        req.parameters["temperType"] = temperType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Closes tempering for that equipment; the reply has no extra fields.
    /// </summary>
    public static void EndTemperEquip(string sNo, long equipSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/EndTemperEquip");
        req.parameters["sNo"] = sNo;
        req.parameters["equipSeq"] = equipSeq.ToString();
        API(req, handler);
    }

    public class SellEquipResult : APIResultData
    {
        public long userGold;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reply of TemperEquip; udEquip is lower-camel.
    /// </summary>
    public class TemperEquipResult : APIResultData
    {
        public long userGold;
        public UdEquip udEquip;// Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reply of RetryTemperEquip.
    /// </summary>
    public class RetryTemperEquipResult : APIResultData
    {
        public long userDiaBonus;
        public long userDiaPay;
        public UdEquip udEquip;// Upcast needed.
        public MissionClearList[] MissionClearList;
    }

    public class EndTemperEquipResult : APIResultData
    {
    }
    #endregion

    #region List  // List
    /// <summary>
    /// Equipment list for the user.
    /// </summary>
    public static void ListEquip(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Equip/ListEquip");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public class ListEquipResult : APIResultData
    {
        public UdEquip[] UdEquip;// Upcast needed.
    }
    #endregion

    #region unit Store
    /// <summary>
    /// Lists unit store entries with the user's currencies and events.
    /// </summary>
    public static void ListUnitStore(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/ListUnitStore");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Sends the store entry id as decimal text.
    /// </summary>
    public static void UnitGamble(string sNo, int unitStoreId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/UnitGamble");
        req.parameters["sNo"] = sNo;
        req.parameters["unitStoreId"] = unitStoreId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Balances, stamina and the server time come back with the store list.
    /// </summary>
    public class ListUnitStoreResult : APIResultData
    {
        public long userGold;
        public long userDiaPay;
        public long userDiaBonus;
        public UdStamina UdStamina; // specific value.
        public DateTime CurrentDate;
        public UnitStoreList[] UnitStoreList;
        public UdEvent[] UdEvent;
    }

    /// <summary>
    /// A gamble can yield units and equipment at once; UdItem is the spent item.
    /// </summary>
    public class UnitGambleResult : APIResultData
    {
        public UdUser UdUser;
        public UdUnit[] UdUnit;
        public UdEquip[] UdEquip;
        public UdItem UdItem;
        public MissionClearList[] MissionClearList;
        public UdEvent UdEvent;
    }

    #endregion

    #region equip Store
    public static void ListEquipStore(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/ListEquipStore");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Equipment counterpart of UnitGamble, keyed by equipStoreId.
    /// </summary>
    public static void EquipGamble(string sNo, int equipStoreId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/EquipGamble");
        req.parameters["sNo"] = sNo;
        req.parameters["equipStoreId"] = equipStoreId.ToString();
        API(req, handler);
    }

    public class ListEquipStoreResult : APIResultData
    {
        public long userGold;
        public long userDiaPay;
        public long userDiaBonus;
        public UdStamina UdStamina;
        public DateTime CurrentDate;
        public GdEquipStore[] EquipStoreList;
    }

    /// <summary>
    /// Overflow rewards can arrive as UdMail entries with a SendMail flag.
    /// </summary>
    public class EquipGambleResult : APIResultData
    {
        public UdUser UdUser;
        public UdEquip[] UdEquip;
        public UdMail[] UdMail;
        public UdItem UdItem;
        public string SendMail;
        public MissionClearList[] MissionClearList;
        public UdEvent UdEvent;
        
    }
    #endregion

    #region Item Store  // Item Store
    public static void ListItemStore(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/ListItemStore");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Buys one item store entry by id.
    /// </summary>
    public static void BuyItem(string sNo, int itemStoreId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/BuyItem");
        req.parameters["sNo"] = sNo;
        req.parameters["itemStoreId"] = itemStoreId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Sends a deliveryTxId as a long plus osType.
    /// </summary>
    public static void BuyDia(string sNo, long deliveryTxId, int osType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Store/BuyDia");
        req.parameters["sNo"] = sNo;
        req.parameters["deliveryTxId"] = deliveryTxId.ToString();
        req.parameters["osType"] = osType.ToString();
        API(req, handler);
    }

    public class ListItemStoreResult : APIResultData
    {
        public long userGold;
        public long userDiaPay;
        public long userDiaBonus;
        public UdStamina UdStamina;  // Store specific value.
        public DateTime CurrentDate;
        public GdItemStore[] GdItemStore;
        public UdEvent[] UdEvent;
    }
    /// <summary>
    /// Reply of BuyItem, including friendshipPoint.
    /// </summary>
    public class BuyItemResult : APIResultData
    {
        public long userGold;
        public long userDiaPay;
        public long userDiaBonus;
        public int friendshipPoint;
        public UdStamina UdStamina; // Store specific value. Upcast needed.
        public UdItem UdItem;   // Upcast needed.
        public UdEvent[] UdEvent;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Only the paid-currency total is returned.
    /// </summary>
    public class BuyDiaResult : APIResultData
    {
        public long remainUserDiaPay;
        public UdEvent[] UdEvent;    // Store specific value.
        public MissionClearList[] MissionClearList;
    }
    #endregion

    #region Mail // Mail
    /// <summary>
    /// Mail list for the user.
    /// </summary>
    public static void ListMail(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/ListMail");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Claims one mail named by uuid.
    /// </summary>
    public static void RewardMail(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/RewardMail");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Claims all mail of one kind.
    /// </summary>
    public static void TotalRewardMail(string sNo, string rewardType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/TotalRewardMail");
        req.parameters["sNo"] = sNo;
        // A null rewardType is sent as "total".
        req.parameters["rewardType"] = rewardType ?? "total";
        API(req, handler);
    }

    /// <summary>
    /// Tab variant: rewardType is an int here and always sent.
    /// </summary>
    public static void TotalRewardMailTab(string sNo, int rewardType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/TotalRewardMailTab");
        req.parameters["sNo"] = sNo;
        req.parameters["rewardType"] = rewardType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Both summons calls name a mail by uuid and return the units or equipment produced.
    /// </summary>
    public static void UseItemSummons(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/UseItemSummons");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    public static void UseEquipSummons(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/UseEquipSummons");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Count only; the reply's count is a long.
    /// </summary>
    public static void CountMail(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mail/CountMail");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public class ListMailResult : APIResultData
    {
        public UdMail[] UdMail;// Upcast needed.
    }
    /// <summary>
    /// A single claim can return any mix of user, stamina, items, equipment, units, scrolls and
    /// town structures.
    /// </summary>
    public class RewardMailResult : APIResultData
    {
        public struct ReturnUnitRewardInfo
        {
            public int UnitId;
            public string Type;
            public int Key;
            public int Value;
        }

        public UdUser UdUser;// Upcast needed
        public UdStamina UdStamina;
        public UdItem[] UdItem;// Upcast needed.
        public UdEquip[] UdEquip;// Upcast needed.
        public UdUnit[] UdUnit;// Upcast needed.
        public UdScroll[] UdScroll;// Upcast needed.
        public UdTownStructure[] UdTownStructure;
        //unit reward 시 복귀 유저 보상 표시 정보
        public ReturnUnitRewardInfo[] ReturnUnitReward;
        public DateTime CurrentDate;
        public MissionClearList[] MissionClearList;
    }
    /// <summary>
    /// SuccessCount and FailedCount tally the batch.
    /// </summary>
    public class TotalRewardMailResult : APIResultData
    {
        public int SuccessCount;
        public int FailedCount;
        public string[] FailedCodelist;//rewardable Count.
        public UdUser UdUser;// Upcast needed
        public UdStamina UdStamina;
        public UdItem[] UdItem;// Upcast needed.
        public UdEquip[] UdEquip;// Upcast needed.
        public UdUnit[] UdUnit;// Upcast needed.
        public UdScroll[] UdScroll;// Upcast needed.
        public UdTownStructure[] UdTownStructure;
        public DateTime CurrentDate;
        public MissionClearList[] MissionClearList;
    }
    /// <summary>
    /// Same as TotalRewardMailResult plus TotalRewardList, the mails that were handled.
    /// </summary>
    public class TotalRewardMailTabResult : APIResultData
    {
        public UdMail[] TotalRewardList;
        public int SuccessCount;
        public int FailedCount;
        public string[] FailedCodelist;//rewardable Count.
        public UdUser UdUser;// Upcast needed
        public UdStamina UdStamina;
        public UdItem[] UdItem;// Upcast needed.
        public UdEquip[] UdEquip;// Upcast needed.
        public UdUnit[] UdUnit;// Upcast needed.
        public UdScroll[] UdScroll;// Upcast needed.
        public UdTownStructure[] UdTownStructure;
        public DateTime CurrentDate;
        public MissionClearList[] MissionClearList;
    }
    public class UseItemSummonsResult : APIResultData
    {
        public UdUnit[] UdUnit;// Upcast needed.
        public MissionClearList[] MissionClearList;
    }
    public class UseEquipSummonsResult : APIResultData
    {
        public UdEquip[] UdEquip;
        public MissionClearList[] MissionClearList;
    }
    /// <summary>
    /// Reply of CountMail.
    /// </summary>
    public class CountMailResult : APIResultData
    {
        public long count;
    }
    #endregion

    #region Daily Dungeon // Daily Dungeon
    /// <summary>
    /// The method name drops the trailing "2" of the server path, as do the three calls below.
    /// </summary>
    public static void ContentDailyDungeon(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("DailyDungeon/ContentDailyDungeon2");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// isTicket is a string flag.
    /// </summary>
    public static void StartDailyDungeon(string sNo, int dungeonId, string isTicket, APIHandler handler)
    {
        APIRequest req = new APIRequest("DailyDungeon/StartDailyDungeon2");
        req.parameters["sNo"] = sNo;
        req.parameters["dungeonId"] = dungeonId.ToString();
        // A null isTicket is sent as "N".
        req.parameters["isTicket"] = isTicket ?? "N";
        API(req, handler);
    }

    /// <summary>
    /// Cleared and Failed both send the dungeon id and the run's uuid.
    /// </summary>
    public static void ClearedDailyDungeon(string sNo, int dungeonId, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("DailyDungeon/ClearedDailyDungeon2");
        req.parameters["sNo"] = sNo;
        req.parameters["dungeonId"] = dungeonId.ToString();
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Failure report; the reply carries only MissionClearList.
    /// </summary>
    public static void FailedDailyDungeon(string sNo, int dungeonId, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("DailyDungeon/FailedDailyDungeon2");
        req.parameters["sNo"] = sNo;
        req.parameters["dungeonId"] = dungeonId.ToString();
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// PlayDate is text and dayOfWeek an int, both as the reply gives them.
    /// </summary>
    public class ContentDailyDungeonResult : APIResultData
    {
        public string PlayDate;
        public int dayOfWeek;
        public UdDailyDungeonSchedule[] UdDailyDungeonScheduleList; // Upcast needed.
    }

    /// <summary>
    /// No request method in this file returns this shape.
    /// </summary>
    public class UseDailyDungeonTicketResult : APIResultData
    {
        public UdItem UdItem;
        public UdTicketDungeon UdTicketDungeon; // Upcast needed.
    }

    /// <summary>
    /// spendItemCount and UdItem report what entry cost.
    /// </summary>
    public class StartDailyDungeonResult : APIResultData
    {
        public DateTime CurrentDate;
        public int spendItemCount;
        public UdItem UdItem;
        public UdStamina UdStamina; // Upcast needed.
        public UdDailyDungeonSchedule UdDailyDungeonSchedule;   // Upcast needed.
    }

    /// <summary>
    /// Adds currency rewards to every field inherited from ClearedQuestResult.
    /// </summary>
    public class ClearDailyDungeonResult : ClearedQuestResult
    {
        public DateTime CurrentDate;
        public long rewardUserDiaBonus;
        public long rewardUserDiaPay;
    }

    /// <summary>
    /// Reply of FailedDailyDungeon.
    /// </summary>
    public class FailedDailyDungeonnResult : APIResultData
    {
        public MissionClearList[] MissionClearList;
    }

    #endregion

    #region Dimension
    /// <summary>
    /// Fetches dimension state, stamina and remainCreateTime.
    /// </summary>
    public static void ContentDimension(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Dimension/ContentDimension");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// unitSeq is a caller-built string, unlike the long unitSeq of the unit calls.
    /// </summary>
    public static void StartDimension(string sNo, string unitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Dimension/StartDimension");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq;
        API(req, handler);
    }

    /// <summary>
    /// unitInfo is caller-formatted and sent unescaped; FailedDimension sends the same pair.
    /// </summary>
    public static void ClearedDimension(string sNo, string uuid, string unitInfo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Dimension/ClearedDimension");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["unitInfo"] = unitInfo;
        API(req, handler);
    }

    public static void FailedDimension(string sNo, string uuid, string unitInfo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Dimension/FailedDimension");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["unitInfo"] = unitInfo;
        API(req, handler);
    }

    /// <summary>
    /// Sends only sNo.
    /// </summary>
    public static void RewardDimension(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Dimension/RewardDimension");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// IsReset is a string flag; remainCreateTime is a long.
    /// </summary>
    public class ContentDimensionResult : APIResultData
    {
        public DateTime CurrentDate;
        public string IsReset;
        public UdDimension UdDimension;
        public UdDimensionUnit[] UdDimensionUnit;
        public UdStamina UdStamina;
        public long remainCreateTime;
    }

    public class StartDimensionResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdDimension UdDimension;
        public UdStamina UdStamina;
    }

    public class ClearedDimensionResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdDimension UdDimension;
        public UdDimensionUnit[] UdDimensionUnit;
        public MissionClearList[] MissionClearList;
    }

    public class FailedDimensionResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdDimension UdDimension;
        public UdDimensionUnit[] UdDimensionUnit;
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reward maps here use int keys, unlike the long-keyed maps in ClearedQuestResult.
    /// </summary>
    public class RewardDimensionResult : APIResultData
    {
        public DateTime CurrentDate;
        public UdDimension UdDimension;
        public Dictionary<int, int> rewardItem;
        public Dictionary<int, long> rewardEquip;
        public Dictionary<int, int> rewardScroll;
        public long rewardUserGold;
        public long rewardUserDiaBonus;
        public long rewardUserDiaPay;
        public UdUser UdUser;
        public UdItem[] UdItem;
        public UdEquip[] UdEquip;
        public UdScroll[] UdScroll;
        public string SendMail;
    }
    #endregion

    #region Raid & Boss
    /// <summary>
    /// Fetches raid info with stamina and the current week.
    /// </summary>
    public static void ContentRaid(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Raid/ContentRaid");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// unitSeq is a caller-built string; raidId and raidListId are sent as decimal text.
    /// </summary>
    public static void StartRaid(string sNo, string unitSeq, int raidId, int raidListId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Raid/StartRaid");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq;
        req.parameters["raidId"] = raidId.ToString();
        req.parameters["raidListId"] = raidListId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// ClearedRaid and FailedRaid send the run uuid and kill counts.
    /// </summary>
    public static void ClearedRaid(string sNo, string uuid, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("Raid/ClearedRaid");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    public static void FailedRaid(string sNo, string uuid, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("Raid/FailedRaid");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Fetches boss state, rankings and reward flag.
    /// </summary>
    public static void ContentBoss(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Boss/ContentBoss");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void RewardBoss(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Boss/RewardBoss");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// difficultyType selects the ranking board.
    /// </summary>
    public static void ListTop100Boss(string sNo, int difficultyType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Boss/ListTop100Boss");
        req.parameters["sNo"] = sNo;
        req.parameters["difficultyType"] = difficultyType.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Starts a boss fight with a party, difficulty and boss ids, all as decimal text.
    /// </summary>
    public static void StartBoss(string sNo, int partyId, int difficultyType, int bossId, int bossListId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Boss/StartBoss");
        req.parameters["sNo"] = sNo;
        req.parameters["partyId"] = partyId.ToString();
        req.parameters["difficultyType"] = difficultyType.ToString();
        req.parameters["bossId"] = bossId.ToString();
        req.parameters["bossListId"] = bossListId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Ends the run with an int score.
    /// </summary>
    public static void EndBoss(string sNo, int partyId, string uuid, int score, APIHandler handler)
    {
        APIRequest req = new APIRequest("Boss/EndBoss");
        req.parameters["sNo"] = sNo;
        req.parameters["partyId"] = partyId.ToString();
        req.parameters["uuid"] = uuid;
        req.parameters["score"] = score.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Reply of ContentRaid.
    /// </summary>
    public class ContentRaidResult : APIResultData
    {
        public UdRaidInfo UdRaidInfo; // Upcast needed.          // response field specific value, can Not use UdRaid
        public UdStamina UdStamina; // Upcast needed.
        public string CurrentWeek;
        public DateTime CurrentDate;
    }
    public class StartRaidResult : APIResultData
    {
        public UdRaid UdRaid;
        public UdStamina UdStamina;
        public DateTime CurrentDate;
    }
    /// <summary>
    /// Clear reply of ClearedRaid: everything in ClearedQuestResult plus the raid record.
    /// </summary>
    public class ClearedRaidResult : ClearedQuestResult
    {
        public UdRaid UdRaid;
    }
    public class FailedRaidResult : APIResultData
    {
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Per-difficulty user totals and rankings are flat int fields.
    /// </summary>
    public class ContentBossResult : APIResultData
    {
        public UdRaidInfo UdRaidInfo; // Upcast needed.          // response field specific value, can Not use UdRaid
        public UdStamina UdStamina; // Upcast needed.
        public UdBoss UdBoss; // Upcast needed.          // response field specific value, can Not use UdBoss
        public int difficultyType;
        public int totalUserCountEasy;
        public int totalUserCountNormal;
        public int totalUserCountHard;
        public int userRankingEasy;
        public int userRankingNormal;
        public int userRankingHard;
        public string isReward; //Y, N
        public string CurrentWeek;
        public DateTime CurrentDate;
    }

    /// <summary>
    /// Reply of RewardBoss with no extra fields.
    /// </summary>
    public class RewardBossResult : APIResultData
    {

    }

    public class StartBossResult : APIResultData
    {
        public UdBoss UdBoss;
        public UdStamina UdStamina; // Upcast needed.
        public DateTime CurrentDate;
    }

    public class EndBossResult : APIResultData
    {
        public MissionClearList[] MissionClearList;
        public UdMissionGeneral[] UdMissionGeneral;
        public UdBoss UdBoss;
        public UdRaidInfo UdRaidInfo;
    }

    /// <summary>
    /// CurrentWeek is an int here but a string in ContentRaidResult and ContentBossResult.
    /// </summary>
    public class ListTop100BossResult : APIResultData
    {
        public RankingList[] listTop100; // Upcast needed.
        public int CurrentWeek;
        public int difficultyType;
        public DateTime CurrentDate;
    }
    /// <summary>
    /// Holds a table name, a last-update time and a hash string.
    /// </summary>
    public struct RevGameDataInfo
    {
        public string tableName;
        public DateTime lastUpdateTime;
        public string hash;
    }

    /// <summary>
    /// Generic reply for table downloads. T must have a parameterless constructor so that
    /// GetData&lt;ListGameDataResult&lt;Row&gt;&gt; satisfies its new() constraint.
    /// </summary>
    public class ListGameDataResult<T> : APIResultData
        where T : new()
    {

        public T[] list;
    }
    #endregion

    #region Mission
    /// <summary>
    /// Lists general missions.
    /// </summary>
    public static void ListMissionGeneral(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mission/ListMissionGeneral");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void ListMissionPeriod(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mission/ListMissionPeriod");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Claims one general mission by id.
    /// </summary>
    public static void RewardMissionGeneral(string sNo, int missionId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mission/RewardMissionGeneral");
        req.parameters["sNo"] = sNo;
        req.parameters["missionId"] = missionId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Period missions also need the tab and mission type.
    /// </summary>
    public static void RewardMissionPeriod(string sNo, int missionId, int tabType, int missionType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Mission/RewardMissionPeriod");
        req.parameters["sNo"] = sNo;
        req.parameters["missionId"] = missionId.ToString();
        req.parameters["tabType"] = tabType.ToString();
        req.parameters["missionType"] = missionType.ToString();
        API(req, handler);
    }

    public class ListMissionGeneralResult : APIResultData
    {
        public UdMissionGeneral[] UdMissionGeneral;
    }
    public class ListMissionPeriodResult : APIResultData
    {
        public UdMissionPeriod[] UdMissionPeriod;
    }
    /// <summary>
    /// Reward maps use int keys; SendMail flags rewards delivered by mail.
    /// </summary>
    public class RewardMissionGeneralResult : APIResultData
    {
        public DateTime CurrentDate;
        public string SendMail;
        public Dictionary<int, int> rewardItem;
        public Dictionary<int, int> rewardUnit;
        public Dictionary<int, long> rewardEquip;
        public Dictionary<int, int> rewardScroll;
        public long rewardUserGold;
        public long rewardUserDiaBonus;
        public long rewardUserDiaPay;
        public UdUser UdUser;
        public UdUnit[] UdUnit;
        public UdItem[] UdItem;
        public UdEquip[] UdEquip;
    }
    /// <summary>
    /// Same layout as RewardMissionGeneralResult.
    /// </summary>
    public class RewardMissionPeriodResult : APIResultData
    {
        public DateTime CurrentDate;
        public string SendMail;
        public Dictionary<int, int> rewardItem;
        public Dictionary<int, int> rewardUnit;
        public Dictionary<int, long> rewardEquip;
        public Dictionary<int, int> rewardScroll;
        public long rewardUserGold;
        public long rewardUserDiaBonus;
        public long rewardUserDiaPay;
        public UdUser UdUser;
        public UdUnit[] UdUnit;
        public UdItem[] UdItem;
        public UdEquip[] UdEquip;
    }

    #endregion

    #region Formation
    /// <summary>
    /// Lists formations.
    /// </summary>
    public static void ListFormation(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Formation/ListFormation");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Upgrades one formation; the reply gives gold and the new UdFormation.
    /// </summary>
    public static void UpgradeFormation(string sNo, int formationId, APIHandler handler)
    {
        APIRequest req = new APIRequest("Formation/UpgradeFormation");
        req.parameters["sNo"] = sNo;
        req.parameters["formationId"] = formationId.ToString();
        API(req, handler);
    }

    public class ListFormationResult : APIResultData
    {
        public UdFormation[] UdFormation;
    }
    public class UpgradeFormationResult : APIResultData
    {
        public UdUser UdUser;
        public long userGold;
        public UdFormation UdFormation;
        public MissionClearList[] MissionClearList;
    }
    #endregion

    #region Friend
    /// <summary>
    /// Lists friends and their units and equipment.
    /// </summary>
    public static void ListFriend(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/ListFriend");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void ListFriendInviteSend(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/ListFriendInviteSend");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void ListFriendInviteReceive(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/ListFriendInviteReceive");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// InviteFriend and InviteShortSNo send the target id unescaped; the short form uses the key
    /// shortSNo.
    /// </summary>
    public static void InviteFriend(string sNo, string friendSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/InviteFriend");
        req.parameters["sNo"] = sNo;
        req.parameters["friendSNo"] = friendSNo;
        API(req, handler);
    }

    /// <summary>
    /// Invites by short id.
    /// </summary>
    public static void InviteShortSNo(string sNo, string shortSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/InviteShortSNo");
        req.parameters["sNo"] = sNo;
        req.parameters["shortSNo"] = shortSNo;
        API(req, handler);
    }

    public static void CancelInviteFriend(string sNo, string friendSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/CancelInviteFriend");
        req.parameters["sNo"] = sNo;
        req.parameters["friendSNo"] = friendSNo;
        API(req, handler);
    }

    /// <summary>
    /// Accepting and rejecting name the inviter through inviteSNo.
    /// </summary>
    public static void AcceptFriend(string sNo, string inviteSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/AcceptFriend");
        req.parameters["sNo"] = sNo;
        req.parameters["inviteSNo"] = inviteSNo;
        API(req, handler);
    }

    public static void RejectFriend(string sNo, string inviteSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/RejectFriend");
        req.parameters["sNo"] = sNo;
        req.parameters["inviteSNo"] = inviteSNo;
        API(req, handler);
    }

    public static void DeleteFriend(string sNo, string friendSNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/DeleteFriend");
        req.parameters["sNo"] = sNo;
        req.parameters["friendSNo"] = friendSNo;
        API(req, handler);
    }

    public static void ListBattleFriend(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/ListBattleFriend");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Sent under the Friend controller although the result type sits in the General region.
    /// </summary>
    public static void ModifyUserDelegateUnit(string sNo, long unitSeq, APIHandler handler)
    {
        APIRequest req = new APIRequest("Friend/ModifyUserDelegateUnit");
        req.parameters["sNo"] = sNo;
        req.parameters["unitSeq"] = unitSeq.ToString();
        API(req, handler);
    }

    /// <summary>
    /// friendDeleteDate is text, not a DateTime.
    /// </summary>
    public class ListFriendResult : APIResultData
    {
        public UdFriend[] UdFriend;
        public UdUnit[] UdFriendUnit;
        public UdEquip[] UdFriendEquip;
        public int friendDeleteCount;
        public string friendDeleteDate;
    }

    /// <summary>
    /// Invite-list, invite, cancel and reject replies return the same UdFriendDomain array.
    /// </summary>
    public class ListFriendInviteSendResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    public class ListFriendInviteReceiveResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    public class InviteFriendResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    public class InviteShortSNoResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    public class CancelInviteFriendResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    /// <summary>
    /// Accepting returns both the friend list and the invite list.
    /// </summary>
    public class AcceptFriendResult : APIResultData
    {
        public UdFriend[] UdFriend;
        public UdUnit[] UdFriendUnit;
        public UdEquip[] UdFriendEquip;
        public UdFriend[] UdFriendDomain;
        public MissionClearList[] MissionClearList;
    }

    public class RejectFriendResult : APIResultData
    {
        public UdFriend[] UdFriendDomain;
    }

    public class DeleteFriendResult : APIResultData
    {
        public UdFriend[] UdFriend;
        public UdUnit[] UdFriendUnit;   //hybrid specific value
        public UdEquip[] UdFriendEquip; //hybrid specific value
    }

    /// <summary>
    /// Battle friends come with point values for guests and friends.
    /// </summary>
    public class ListBattleFriendResult : APIResultData
    {
        public UdFriend[] UdBattleFriendList; //friend Type
        public UdUnit[] UdBattleFriendUnit;
        public UdEquip[] UdBattleFriendEquip;
        
        public int GuestPoint;
        public int FriendPoint;
        
    }

    #endregion

    #region Intrusion
    /// <summary>
    /// Lists intrusions.
    /// </summary>
    public static void ListIntrusion(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/ListIntrusion");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    public static void ContentIntrusion(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/ContentIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// inviteType is sent as decimal text.
    /// </summary>
    public static void InviteIntrusion(string sNo, string uuid, int inviteType, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/InviteIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["inviteType"] = inviteType.ToString();
        API(req, handler);
    }

    public static void AcceptIntrusion(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/AcceptIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    public static void StartIntrusion(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/StartIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// uuid and battleUuid are separate values, and damageScore is an int.
    /// </summary>
    public static void EndIntrusion(string sNo, string uuid, string battleUuid, int damageScore, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/EndIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        req.parameters["battleUuid"] = battleUuid;
        req.parameters["damageScore"] = damageScore.ToString();
        API(req, handler);
    }

    public static void RewardIntrusion(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Intrusion/RewardIntrusion");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Reply of ListIntrusion.
    /// </summary>
    public class ListIntrusionResult : APIResultData
    {
        public UdIntrusion[] UdIntrusion;
    }

    public class ContentIntrusionResult : APIResultData
    {
        public UdIntrusion UdIntrusion;
        public UdIntrusionMemberDomain[] UdIntrusionMemberDomain;
    }

    public class InviteIntrusionResult : APIResultData
    {
    }

    public class AcceptIntrusionResult : APIResultData
    {
        public MissionClearList[] MissionClearList;
    }


    public class StartIntrusionResult : APIResultData
    {
        public UdIntrusion UdIntrusion;
        public UdIntrusionMember UdIntrusionMember;
        public UdStamina UdStamina;
        public DateTime CurrentDate;
    }

    /// <summary>
    /// Inherits all clear fields and adds the intrusion and its members.
    /// </summary>
    public class EndIntrusionResult : ClearedQuestResult
    {
        public UdIntrusion UdIntrusion;
        public UdIntrusionMember[] UdIntrusionMember;
    }

    /// <summary>
    /// rewardMailCount reports how many mails were sent.
    /// </summary>
    public class RewardIntrusionResult : APIResultData
    {
        public UdIntrusionMember UdIntrusionMember;
        public int rewardMailCount;
        public MissionClearList[] MissionClearList;
    }
    #endregion

    #region Event Dungeon
    /// <summary>
    /// Fetches event dungeons, schedules and toggle buttons.
    /// </summary>
    public static void ContentEventDungeon(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("EventDungeon/ContentEventDungeon");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// scheduleId, dungeonId and partyId are all sent as decimal text.
    /// </summary>
    public static void StartEventDungeon(string sNo, int scheduleId, int dungeonId, int partyId, APIHandler handler)
    {
        APIRequest req = new APIRequest("EventDungeon/StartEventDungeon");
        req.parameters["sNo"] = sNo;
        req.parameters["scheduleId"] = scheduleId.ToString();
        req.parameters["dungeonId"] = dungeonId.ToString();
        req.parameters["partyId"] = partyId.ToString();
        API(req, handler);
    }

    /// <summary>
    /// Unlike ClearedQuest, this also sends scheduleId and dungeonId.
    /// </summary>
    public static void ClearedEventDungeon(string sNo, int scheduleId, int dungeonId, string uuid, string clearQuestSubId, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("EventDungeon/ClearedEventDungeon");
        req.parameters["sNo"] = sNo;
        req.parameters["scheduleId"] = scheduleId.ToString();
        req.parameters["dungeonId"] = dungeonId.ToString();
        req.parameters["uuid"] = uuid;
        // clearQuestSubId must not be null, since ToString() is called on it.
        req.parameters["clearQuestSubId"] = clearQuestSubId.ToString();
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    /// <summary>
    /// No scheduleId is sent on failure.
    /// </summary>
    public static void FailedEventDungeon(string sNo, int dungeonId, string uuid, int monsterKill, int bossKill, APIHandler handler)
    {
        APIRequest req = new APIRequest("EventDungeon/FailedEventDungeon");
        req.parameters["sNo"] = sNo;
        req.parameters["dungeonId"] = dungeonId.ToString();
        req.parameters["uuid"] = uuid;
        req.parameters["monsterKill"] = monsterKill.ToString();
        req.parameters["bossKill"] = bossKill.ToString();
        API(req, handler);
    }

    /// <summary>
    /// ToggleButtonList arrives with the dungeon and schedule arrays.
    /// </summary>
    public class ContentEventDungeonResult : APIResultData
    {
        public UdEventDungeon[] UdEventDungeon; // Upcast needed.
        public UdDungeonSchedule[] UdDungeonSchedule; // Upcast needed.
        public DateTime CurrentDate;
        public ContentButtonInfo[] ToggleButtonList;
    }

    public class StartEventDungeonResult : APIResultData
    {
        public UdQuestTemporary[] UdQuestTemporary; // Upcast needed.
        public UdEventDungeon UdEventDungeon; // Upcast needed.
        public UdStamina UdStamina; // Upcast needed.
        public DateTime CurrentDate;
    }

    /// <summary>
    /// One reward line of id, count and type, used by ClearedEventDungeonResult.
    /// </summary>
    public class completeReward
    {
        public int rewardId;
        public int rewardCount;
        public int rewardType;
    }

    /// <summary>
    /// Adds completion and story reward lists to the clear fields.
    /// </summary>
    public class ClearedEventDungeonResult : ClearedQuestResult
    {
        public UdEventDungeon[] UdEventDungeon;
        public completeReward[] completeReward;
        public completeReward[] storyReward;
    }
    public class FailedEventDungeonResult : APIResultData
    {
        public UdUser UdUser; // Upcast needed.
        public int ContinueDia;
    }
    #endregion

    #region Arena
    /// <summary>
    /// Fetches arena rankings, party, stamina and reward flag.
    /// </summary>
    public static void ContentArena(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/ContentArena");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// party is caller-formatted text sent unescaped.
    /// </summary>
    public static void ModifyArenaParty(string sNo, string party, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/ModifyArenaParty");
        req.parameters["sNo"] = sNo;
        req.parameters["party"] = party;
        API(req, handler);
    }

    /// <summary>
    /// useDia is sent as decimal text.
    /// </summary>
    public static void StartArena(string sNo, int useDia, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/StartArena");
        req.parameters["sNo"] = sNo;
        req.parameters["useDia"] = useDia.ToString();
        API(req, handler);
    }

    /// <summary>
    /// ClearedArena and FailedArena both send only the uuid.
    /// </summary>
    public static void ClearedArena(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/ClearedArena");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    public static void FailedArena(string sNo, string uuid, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/FailedArena");
        req.parameters["sNo"] = sNo;
        req.parameters["uuid"] = uuid;
        API(req, handler);
    }

    /// <summary>
    /// Claims the arena reward; the reply may report SendMail.
    /// </summary>
    public static void RewardArena(string sNo, APIHandler handler)
    {
        APIRequest req = new APIRequest("Arena/RewardArena");
        req.parameters["sNo"] = sNo;
        API(req, handler);
    }

    /// <summary>
    /// Three ranking maps keyed by int, read by Json.NET from the JSON object's keys.
    /// </summary>
    public class ContentArenaResult : APIResultData
    {
        public Dictionary<int, ArenaUserInfo> ArenaRankingMap;
        public Dictionary<int, ArenaUserInfo> ArenaFriendRankingMap;
        public Dictionary<int, ArenaUserInfo> ArenaBeforeRankingMap;

        public UdArena UdArena; // Upcast Needed
        public UdParty UdParty; // Upcast Needed
        public UdStamina UdStamina; // Upcast Needed
        public int userArenaRanking;
        public int userArenaScore;
        public DateTime CurrentDate;
        public string isReward; //Y, N
    }
    public class ModifyArenaPartyResult : APIResultData
    {
        public UdParty UdParty; // Upcast Needed
    }
    /// <summary>
    /// Carries everything about the chosen opponent, from party and formation to town data.
    /// </summary>
    public class StartArenaResult : APIResultData
    {
        public UdUser UdUser; // Upcast Needed
        public UdStamina UdStamina; // Upcast Needed
        public UdArena UdArena; // Upcast Needed
        public string targetSNo;
        public int targetRanking;
        public int targetScore;
        public int targetLeaderUnit;
        public UdUnit targetDelegateUnit; // Upcast Needed
        public string targetNickname;
        public UdParty targetParty; // Upcast Needed
        public UdFormation targetFormation; // Upcast Needed
        public UdUnit[] targetUnitList; // Upcast Needed
        public UdEquip[] targetEquipList; // Upcast Needed
        public UdTown[] targetTownList; // Upcast Needed
        public UdTownStructure[] targetTownStructureList; // Upcast Needed
        public DateTime CurrentDate;
    }

    /// <summary>
    /// appendArenaScore is the gain; FailedArenaResult reports spendArenaScore instead.
    /// </summary>
    public class ClearedArenaResult : APIResultData
    {
        public int userArenaRanking;
        public int userArenaScore;
        public int appendArenaScore;
        public UdArena UdArena; // Upcast Needed
        public UdStamina UdStamina; // Upcast Needed
        public MissionClearList[] MissionClearList;
    }

    /// <summary>
    /// Reply of FailedArena.
    /// </summary>
    public class FailedArenaResult : APIResultData
    {
        public int userArenaRanking;
        public int userArenaScore;
        public int spendArenaScore;
        public UdArena UdArena;
        public UdStamina UdStamina; // Upcast Needed
        public MissionClearList[] MissionClearList;
    }

    public class RewardArenaResult : APIResultData
    {
        public string SendMail;
        public MissionClearList[] MissionClearList;
    }
    #endregion
}
#endregion
