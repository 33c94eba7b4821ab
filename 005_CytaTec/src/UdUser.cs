using UnityEngine;
using System.Text;
using System;

// 유저
public struct UdUser
{
    // 튜토리얼 진행 상태값 (여기 추가 하는 경우 반드시 DataManager에 튜토리얼 리셋 코드를 추가해 줘야 한다.)
    public const int TUTORIAL_RISEMARA              = 11;   // 리즈마라 도착
    /// <summary>
    /// Tutorial steps are ordered ascending. IsCompleted* checks compare with &gt;=, so the order
    /// of these values matters.
    /// </summary>
    public const int TUTORIAL_TOWN                  = 12;   // 마을 진입
    public const int TUTORIAL_QUEST_1_1             = 13;   // 1-1 이벤트 던전 완료
    public const int TUTORIAL_PARTY                 = 14;   // 영웅 슬롯에 드래곤 장착
    public const int TUTORIAL_QUEST_1_2             = 15;   // 1-2 이벤트 던전 완료
    public const int TUTORIAL_PARTY2                = 16;   // 장비 슬롯에 미스릴 갑옷 장착
    public const int TUTORIAL_QUEST_1_3             = 17;   // 1-3 이벤트 던전 완료
    public const int TUTORIAL_TOWN_BUILD			= 18;	// 도준 왕국 시설짓기 인터랙션 튜토리얼 완료
    public const int TUTORIAL_COMPLETE              = 19;   // 튜토리얼 완료

    public string sNo;
    public string nickname;

    private byte[] _shortSNo;

    /// <summary>
    /// The setter decodes the bytes as ASCII into shortSNoString. A null value would make GetString
    /// throw.
    /// </summary>
    public byte[] shortSNo
    {
        private get { return _shortSNo; }

        set
        {
            _shortSNo = value;

            // shortSNo를 ASCII 문자열로 치환한다.
            shortSNoString = System.Text.Encoding.ASCII.GetString(shortSNo);
        }
    }

    public long userGold;
    public long userDiaPay;

    /// <summary>
    /// Total is paid plus bonus.
    /// </summary>
    public long userDia
    {
        get { return userDiaPay + userDiaBonus; }
    }

    // 젬-보너스
    public long userDiaBonus;
    public int userRank;
    public int userExp;
    public int userMonsterKillCount;
    public int unitInvenId;

    public string userComment;
    // 유저의 리더 유닛 seq
    public long userLeaderUnit;

    // 유저의 출진 유닛
    private long _userDelegateUnit;
    public long userDelegateUnit { 
        // Any value of 0 or below is reported as seq 1.
        get{ var delegateUnit = _userDelegateUnit > 0 ? _userDelegateUnit : 1;
            return delegateUnit;
        }
        set{ _userDelegateUnit = value;}
    }
    public bool IsLeaderDelegateUnit(long unitSeq)
    {
        if (userDelegateUnit == unitSeq || userLeaderUnit == unitSeq)
            return true;

        return false;
    }
    // 친구 포인트
    public int friendshipPoint;
    // 하루에 친구 삭제 횟수 제한
    public int friendDeleteCount;
    // 친구삭제시 친구 삭제 카운트 초기화를 위한 날짜저장
    public string friendDeleteDate;
    // 친구 침공 포인트
    public int intrusionPoint;
    // 친구 침공 ID
    public int intrusionId;

    // shortSNoString
    public string GetShortSNo()
    {
        if (string.IsNullOrEmpty(this.shortSNoString))
        {
            return string.Empty;
        }

        return this.shortSNoString;
    }

    // 초기 x값 계산에 사용될 shortSNoString
    private string shortSNoString;
    // 최초 시작 여부
    // 최초 시작시 캐릭터 설정을 한 후 튜토리얼 부터 진행 하지만
    // DB에서 값을 내리기 때문에 진행상태를 0으로 둔다.
    public int statusTutorial;
    //프로퍼티로 보이지만, 비트단위로 한번씩만 노출되는 튜토리얼을 관리한다.
    public long statusTutorial2;    
    public bool IsCompletedGacha() { return statusTutorial >= TUTORIAL_RISEMARA; }
    public bool IsCompletedRisemara() { return statusTutorial >= TUTORIAL_TOWN; }
    public bool IsCompletedTutorial() { return statusTutorial >= TUTORIAL_COMPLETE; }
    /// <summary>
    /// Each flag is a bit index into statusTutorial2. The flag value must stay below 64 for the
    /// shift to fit a long.
    /// </summary>
    public bool IsCompletedConditionalTutorial(TutorialFlags flag)
    {
        if (flag == TutorialFlags.None)
            return true;

        long mask = 1L << (int)flag;
        return ((statusTutorial2 & mask) == mask);
    }

	public int unitGambleCount;

    public string isAgreeStore;

    public bool IsAgreeStore()
    {
        if (string.IsNullOrEmpty(this.isAgreeStore))
            return false;

        // Only the exact string "Y" counts as agreed, and the comparison is case sensitive.
        return (isAgreeStore.Equals("Y")) ? true : false;
    }
}
