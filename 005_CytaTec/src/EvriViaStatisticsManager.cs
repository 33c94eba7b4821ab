/*
 * Collects per-unit battle statistics while recording is on, keyed by unit id, and writes them out
 * as tab-separated text files. RecordDamage and RecordKill update value copies of UnitData held in
 * a shared dictionary. MakeSnapshot copies a party's current figures into a per-round Snapshot,
 * kept apart for the player's party and the other party. AddDamageLog appends entries grouped by
 * round. StartRecording has to come first, since the record methods do nothing until it runs and
 * it clears earlier data.
 */
using System;
using System.Collections.Generic;

public static class EvriViaStatisticsManager
{
    #region Struct

    /// <summary>
    /// Running totals for one unit; every field starts at zero, and the rate properties turn the
    /// counts into percentages.
    /// </summary>
    public struct UnitData
    {
        public double damageDealt;
        public double healingDone;
        public double damageTaken;
        public int kills;

        public int attackCount;         // 攻撃回数
        public int hitCount;            // 命中回数
        public int criticalCount;       // クリティカル発生回数
        public int damagedCount;        // 被命中回数
        public int dodgeCount;          // 回避回数

        /// <summary>
        /// Percentage of attacks that hit: hitCount 3 of attackCount 4 gives 75.0; returns 0 while
        /// nothing has hit.
        /// </summary>
        public float hitRate
        {
            get
            {
                if (hitCount == 0)
                {
                    return 0.0f;
                }
                return (float)hitCount / ((float)attackCount) * 100.0f;
            }
        }
        /// <summary>
        /// Percentage of attacks that were critical, measured against attackCount like hitRate; 0
        /// while no critical is recorded.
        /// </summary>
        public float criticalRate
        {
            get
            {
                if (criticalCount == 0)
                {
                    return 0.0f;
                }
                return (float)criticalCount / ((float)attackCount) * 100.0f;
            }
        }
        /// <summary>
        /// Percentage of incoming hits that were dodged, measured against damagedCount rather than
        /// attackCount: 2 dodges out of 8 times hit gives 25.0.
        /// </summary>
        public float dodgeRate
        {
            get
            {
                if (dodgeCount == 0)
                {
                    return 0.0f;
                }
                    
                return (float)dodgeCount / ((float)damagedCount) * 100.0f;
            }
        }

        /// <summary>
        /// Field-by-field sum, used by GetPartySumUnitData to total a party; the rates of the
        /// result follow from the summed counts instead of being averaged.
        /// </summary>
        public static UnitData operator +(UnitData a, UnitData b)
        {
            return new UnitData
            {
                damageDealt = a.damageDealt + b.damageDealt,
                damageTaken = a.damageTaken + b.damageTaken,
                healingDone = a.healingDone + b.healingDone,
                kills = a.kills + b.kills,
                attackCount = a.attackCount + b.attackCount,
                hitCount = a.hitCount + b.hitCount,
                criticalCount = a.criticalCount + b.criticalCount,
                damagedCount = a.damagedCount + b.damagedCount,
                dodgeCount = a.dodgeCount + b.dodgeCount,
            };
        }
        public static UnitData operator -(UnitData a, UnitData b)
        {
            return new UnitData
            {
                damageDealt = a.damageDealt - b.damageDealt,
                damageTaken = a.damageTaken - b.damageTaken,
                healingDone = a.healingDone - b.healingDone,
                kills = a.kills - b.kills,
                attackCount = a.attackCount - b.attackCount,
                hitCount = a.hitCount - b.hitCount,
                criticalCount = a.criticalCount - b.criticalCount,
                damagedCount = a.damagedCount - b.damagedCount,
                dodgeCount = a.dodgeCount - b.dodgeCount,
            };
        }
    }
    #endregion

    #region Class

    /// <summary>
    /// Figures for a set of units frozen at one round; UnitData is a struct copied when each Info
    /// is built, so later changes to the live totals do not alter a stored snapshot.
    /// </summary>
    public class Snapshot
    {
        #region Struct
        /// <summary>
        /// One row of a snapshot; with a null unit it keeps placeholder values: id 0, level 1,
        /// empty names, NPC type None and zeroed stats.
        /// </summary>
        public struct Info
        {
            public int id;
            public int baseInfoId;
            public string unitName;
            public int unitLevel;
            public string partyName;
            public CytaTec.NPCType npcType;
            public UnitData unitData;

            public Info(EvriViaUnit unit)
            {
                id = 0;
                baseInfoId = 0;
                unitName = string.Empty;
                unitLevel = 1;
                partyName = string.Empty;
                npcType = CytaTec.NPCType.None;
                unitData = new UnitData();

                if (unit != null)
                {
                    id = unit.id;
                    baseInfoId = unit.infoId;
                    unitName = unit.name;
                    unitLevel = unit.level;
                    // The unit must belong to a party, since the party's name is read here and
                    // later matched by GetPartySumUnitData.
                    partyName = unit.party.name;
                    npcType = unit.npcType;
                    // Copies the unit's current totals from the shared dictionary, so an Info must
                    // be built after the round's figures have been recorded.
                    unitData = GetUnitData(id);
                }
            }
        }
        #endregion

        public int round;
        public List<Info> infos = new List<Info>();

        public Snapshot(int round)
        {
            this.round = round;
        }

        public string GetBattleLog()
        {
            string result = string.Empty;

            return result;
        }
        /// <summary>
        /// Builds one CRLF-terminated, tab-separated line per unit in the column order of the
        /// header written by SaveBattleRecord. Damage is truncated to an integer, so 123.9 becomes
        /// 123. Rates have no decimals and at least two digits, so 5.2 becomes 05% and 100 stays
        /// 100%.
        /// </summary>
        public string GetBattleRecord()
        {
            string result = string.Empty;

            foreach (var item in infos)
            {
                var unitData = item.unitData;
                
                result += item.unitName + "\t";
                result += item.unitLevel + "\t";
                result += round + "\t";
                result += (int)unitData.damageDealt + "\t";
                result += unitData.attackCount + "\t";
                result += unitData.hitCount + "\t";
                result += string.Format("{0:00}%",unitData.hitRate) + "\t";
                result += unitData.criticalCount + "\t";
                result += string.Format("{0:00}%",unitData.criticalRate) + "\t";
                result += (int)unitData.damageTaken + "\t";
                result += unitData.dodgeCount + "\t";
                result += string.Format("{0:00}%",unitData.dodgeRate) + "\r\n";
            }

            return result;
        }
    }
    #endregion

    #region Property
    public static bool isRecording { get { return _recording; } }

    public static int monsterKillCount { get { return _monsterKillCount; } }
    public static int bossKillCount { get { return _bossKillCount; } }
    #endregion

    #region Private Static Fields
    static bool _recording = false;
    static int _monsterKillCount = 0;
    static int _bossKillCount = 0;

    /// <summary>
    /// Live totals per unit id; entries are replaced whole through _SetUnitData because UnitData is
    /// a value type.
    /// </summary>
    static Dictionary<int, UnitData> _unitDataDict = new Dictionary<int, UnitData>();

    static Dictionary<int, Snapshot> _myPartyRecord = new Dictionary<int, Snapshot>();
    static Dictionary<int, Snapshot> _otherPartyRecord = new Dictionary<int, Snapshot>();

    /// <summary>
    /// Damage logs keyed by round; unlike the other collections it is cleared only when recording
    /// starts in round 1, so logs from later rounds accumulate alongside it.
    /// </summary>
    static Dictionary<int, List<CytaTec.DamageLog>> _battleLog = new Dictionary<int, List<CytaTec.DamageLog>>();

    #endregion

    #region Public Methods
    /// <summary>
    /// Turns recording on and clears earlier results; RecordDamage and RecordKill ignore every call
    /// while recording is off.
    /// </summary>
    public static void StartRecording()
    {
        _recording = true;

        _Init();
    }
    public static void StopRecording()
    {
        _recording = false;
    }
    /// <summary>
    /// Reads the play manager's current round, so the controller instance must exist before
    /// StartRecording is called.
    /// </summary>
    private static void _Init()
    {
        _unitDataDict.Clear();
        _myPartyRecord.Clear();
        _otherPartyRecord.Clear();

        if (EvriViaController.sharedInstance.playManager.currentRound == 1)
        {
            _battleLog.Clear();
        }

        _monsterKillCount = 0;
        _bossKillCount = 0;
    }

    public static UnitData GetUnitData(EvriViaUnit unit)
    {
        if (unit != null)
        {
            return _GetUnitData(unit.id);
        }
        return new UnitData();
    }
    public static UnitData GetUnitData(int id)
    {
        return _GetUnitData(id);
    }

    /// <summary>
    /// Totals the stored copy from every round's snapshot on the party's side, keeping rows whose
    /// party name equals this party's name; a unit counts once for each snapshot that lists it.
    /// </summary>
    public static UnitData GetPartySumUnitData(EvriViaParty party)
    {
        UnitData result = new UnitData();
        var snapshots = GetSnapshots(party.type);

        foreach (var pair in snapshots)
        {
            var snapshot = pair.Value;

            for (int i = 0; i < snapshot.infos.Count; ++i)
            {
                var info = snapshot.infos[i];

                if (info.partyName.Equals(party.name))
                {
                    result += info.unitData;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Credits one action by from on unit. The receiver gets a damagedCount and either damage or
    /// healing; the attacker gets an attackCount, plus a hit and possibly a critical when the
    /// action lands. A negative actualDamage is healing: -30 adds 30 to the receiver's healingDone
    /// and nothing to the attacker's damageDealt.
    /// </summary>
    public static void RecordDamage(EvriViaUnit unit, EvriViaUnit from, CytaTec.DamageInfo damageInfo, double actualDamage, int round)
    {
        if (isRecording)
        {
            if (unit == null || from == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("StatisticsManager.RecordDamage() : unit is null."));
                return;
            }
            
            UnitData udata = _GetUnitData(unit.id);
            
            udata.damagedCount += 1;
            
            // A dodge needs positive damage flagged as missed; a zero-damage action counts as
            // being hit but never as a dodge.
            if (damageInfo.damage > 0.0 && damageInfo.miss)
            {
                udata.dodgeCount += 1;
            }
            if (actualDamage >= 0)
            {
                udata.damageTaken += actualDamage;
            }
            else
            {
                udata.healingDone += -actualDamage;
            }
            
            _SetUnitData(unit.id, udata);
            
            udata = _GetUnitData(from.id);
            udata.attackCount += 1;
            
            // Only actions with positive damage that did not miss count as hits; a missed or
            // zero-damage attack still raises attackCount and so lowers hitRate.
            if (damageInfo.damage > 0.0 && !damageInfo.miss)
            {
                if (damageInfo.isCritical)
                {
                    udata.criticalCount += 1;
                }
                udata.hitCount += 1;
            }
            if (actualDamage >= 0)
            {
                udata.damageDealt += actualDamage;
            }
            
            _SetUnitData(from.id, udata);

            if (udata.damageDealt >= 0)
            {
                AddDamageLog(round, new CytaTec.DamageLog(unit.statInfo, from.statInfo, damageInfo, actualDamage, EvriViaController.sharedInstance.playManager.playTime));
            }
        }
    }
    /// <summary>
    /// The boss and monster counters for the other party are updated before the null check, so a
    /// kill with a null killer still counts there but credits no unit.
    /// </summary>
    public static void RecordKill(EvriViaUnit from, EvriViaUnit to)
    {
        if (isRecording)
        {
            if (to != null && to.IsOtherParty())
            {
                if (to.IsBoss())
                {
                    _bossKillCount += 1;
                }
                else
                {
                    _monsterKillCount += 1;
                }
            }

            if (to == null || from == null)
            {
                UnityEngine.Debug.LogWarning(string.Format("StatisticsManager.RecordKill() : unit is null."));
                return;
            }
            
            UnitData udata = _GetUnitData(from.id);
            
            udata.kills += 1;
            
            _SetUnitData(from.id, udata);
        }
    }

    public static void ClearMonsterKillCount()
    {
        _monsterKillCount = 0;
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// TryGetValue sets the out value to default on a miss, so an unknown id yields all zeros
    /// without adding an entry; the result is a copy and has to be written back with _SetUnitData.
    /// </summary>
    static UnitData _GetUnitData(int id)
    {
        UnitData udata = new UnitData();
        _unitDataDict.TryGetValue(id, out udata);
        
        return udata;
    }
    static void _SetUnitData(int id, UnitData unitData)
    {
        _unitDataDict[id] = unitData;
    }

    /// <summary>
    /// Stores the snapshot under its round, replacing any earlier snapshot for that round on the
    /// same side.
    /// </summary>
    public static void MakeSnapshot(int round, EvriViaParty party)
    {
        Snapshot report = new Snapshot(round);
        
        for (int i = 0, count = party.members.Count; i < count; ++i)
        {
            EvriViaUnit member = party.members[i];

            Snapshot.Info partyInfo = new Snapshot.Info(member);
            
            report.infos.Add(partyInfo);
        }

        var snapshots = GetSnapshots(party.type);
        snapshots[round] = report;
    }

    /// <summary>
    /// Gives each member fresh zeroed totals, so the next snapshot shows only what happens after
    /// this call; snapshots already taken stay unchanged.
    /// </summary>
    public static void ClearPartyUnitData(EvriViaParty party)
    {
        for (int i = 0, count = party.members.Count; i < count; ++i)
        {
            EvriViaUnit unit = party.members[i];
            _SetUnitData(unit.id, new UnitData());
        }
    }

    /// <summary>
    /// Any type other than My selects the other-party dictionary; the live dictionary is returned,
    /// so writes through it change the stored records.
    /// </summary>
    public static Dictionary<int, Snapshot> GetSnapshots(EvriViaParty.Type type)
    {
        return (type == EvriViaParty.Type.My ? _myPartyRecord : _otherPartyRecord);
    }

    /// <summary>
    /// Appends to the round's list, creating and registering the list on that round's first log,
    /// and returns the list now holding the entry.
    /// </summary>
    public static List<CytaTec.DamageLog> AddDamageLog(int round, CytaTec.DamageLog log)
    {
        List<CytaTec.DamageLog> logList = new List<CytaTec.DamageLog>();

        if (_battleLog.TryGetValue(round, out logList))
        {
            logList.Add(log);
        }
        else
        {
            logList = new List<CytaTec.DamageLog>();
            logList.Add(log);
            _battleLog.Add(round, logList);
        }

        if (_battleLog == null)
        {
            _battleLog = new Dictionary<int, List<CytaTec.DamageLog>>();
        }

        return logList;
    }

    #endregion

    /// <summary>
    /// Writes two files named with the current minute: a table of the player party's snapshots, and
    /// the damage logs grouped by round. Returns false after logging if any step throws; a failure
    /// on the second file leaves the first one written.
    /// </summary>
    public static bool SaveBattleRecord()
    {
        string damageData = string.Empty;
        string recordData = string.Empty;

        #region RecordData
        recordData += "name\t";
        recordData += "level\t";
        recordData += "round\t";
        recordData += "dealt damage\t";
        recordData += "attack count\t";
        recordData += "hit count\t";
        recordData += "hit rate\t";
        recordData += "critical count\t";
        recordData += "critical rate\t";
        recordData += "taken damage\t";
        recordData += "dodge count\t";
        recordData += "dodge rate\r\n";
        #endregion

        foreach (var snapshot in GetSnapshots(EvriViaParty.Type.My))
        {
            recordData += snapshot.Value.GetBattleRecord();
        }

        #region DamageData
        // Rounds appear in the dictionary's enumeration order, each under a banner line and
        // followed by a blank line.
        foreach (var roundLog in _battleLog)
        {
            damageData += string.Format("**********   Round {0}   **********\r\n\r\n", roundLog.Key);

            foreach (var log in roundLog.Value)
            {
                damageData += log.GetLog() + "\r\n";
            }

            damageData += "\r\n";
        }
        #endregion

        // Files go under Log/Battle in the process's current working directory, not in the
        // application's persistent data folder.
        string path = System.IO.Path.GetFullPath(".");
        string fileName, filePath;

        // The timestamp uses a 24-hour clock, so a morning and an evening save at the same
        // clock time get different names.
        string dateString = DateTime.Now.ToString("yyyyMMddHHmm");

        try
        {
            #region Write RecordData
            fileName = string.Format("/galdatra_battle_statistics_{0}.txt", dateString);
            // The trailing slash makes GetDirectoryName return the Log/Battle folder itself, and
            // the file names begin with a slash to join onto it.
            filePath = System.IO.Path.GetDirectoryName(path + "/Log/Battle/");

            if (!System.IO.Directory.Exists(filePath))
            {
                System.IO.Directory.CreateDirectory(filePath);
            }

            System.IO.File.WriteAllText(filePath + fileName, recordData);
            #endregion

            #region Write DamageData
            fileName = string.Format("/galdatra_battle_log_{0}.txt", dateString);

            if (!System.IO.Directory.Exists(filePath))
            {
                System.IO.Directory.CreateDirectory(filePath);
            }

            System.IO.File.WriteAllText(filePath + fileName, damageData);
            #endregion
        }
        catch(Exception exception)
        {
            UnityEngine.Debug.LogException(exception);

            return false;
        }

        return true;
    }
}
