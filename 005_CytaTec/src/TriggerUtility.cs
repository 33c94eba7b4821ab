/*
 * Static helpers that the trigger system uses to turn loosely typed parameters (boxed values,
 * strings such as "10~100" or "50%", nested arrays) into numbers, vectors and attack descriptions.
 * Level scaling reads a "min~max" range and interpolates linearly by level, with ObjectToFloat,
 * DivideByTilde and CalculateCurrentLevelValue calling into each other. Geometry helpers find
 * where a movement line meets a square or circle boundary on the XZ plane around the origin. A few
 * instance coroutines spawn prefabs that destroy themselves, and a small CustomYieldInstruction
 * waits in unscaled time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TriggerUtility : MonoBehaviour {
    /// <summary>
    /// Binds methodName on target to a DelegateFunction, matching the name without regard to case.
    /// Any binding error, such as no such method or a signature mismatch, is swallowed and gives
    /// null, so callers must check the result.
    /// </summary>
    public static DelegateFunction GetDelegateFunction(object target, string methodName) {
        try {
            DelegateFunction handler = (DelegateFunction)System.Delegate.CreateDelegate(
                    typeof(DelegateFunction),
                    target,
                    methodName, true);
            return handler;
        }
        catch(System.Exception) { }
        return null;
    }
    /// <summary>
    /// The int is cast to TriggerCalcuationOperator. An unknown value logs a warning and returns 0.
    /// Division follows float rules, so v2 = 0 gives infinity or NaN rather than an exception.
    /// </summary>
    public static float Calculate(int calcuationOperator, float v1, float v2) {
        switch((TriggerCalcuationOperator)calcuationOperator) {
        case TriggerCalcuationOperator.ADDITION:
            return v1 + v2;
        case TriggerCalcuationOperator.SUBTRACTION:
            return v1 - v2;
        case TriggerCalcuationOperator.MULTIPLICATION:
            return v1 * v2;
        case TriggerCalcuationOperator.DIVISION:
            return v1 / v2;
        }
        Debug.LogWarning("Failed! : Using the arithmetic operator can not be used in the calculation.");
        return 0.0f;
    }
    /// <summary>
    /// The comparisons are exact float comparisons. An operator this overload does not handle logs
    /// a warning and returns false.
    /// </summary>
    public static bool Compare(int comparisonOperator, float v1, float v2) {
        switch((TriggerComparisonOperator)comparisonOperator) {
        case TriggerComparisonOperator.EQUALS:
            return v1 == v2;
        case TriggerComparisonOperator.NOT_EQUAL_TO:
            return v1 != v2;
        case TriggerComparisonOperator.LESS_THAN:
            return v1 < v2;
        case TriggerComparisonOperator.LESS_THAN_OR_EQUAL_TO:
            return v1 <= v2;
        case TriggerComparisonOperator.GREATER_THAN:
            return v1 > v2;
        case TriggerComparisonOperator.GREATER_THAN_OR_EQUAL_TO:
            return v1 >= v2;
        }
        Debug.LogWarning("Failed! : Using the comparison operator can not be used in the calculation.");
        return false;
    }
    /// <summary>
    /// Only EQUALS and NOT_EQUAL_TO are handled. Unity's Vector3 equality tolerates very small
    /// differences, so nearly equal vectors count as equal.
    /// </summary>
    public static bool Compare(int comparisonOperator, Vector3 v1, Vector3 v2) {
        switch((TriggerComparisonOperator)comparisonOperator) {
        case TriggerComparisonOperator.EQUALS:
            return v1 == v2;
        case TriggerComparisonOperator.NOT_EQUAL_TO:
            return v1 != v2;
        }
        Debug.LogWarning("Failed! : Using the comparison operator can not be used in the calculation.");
        return false;
    }
    /// <summary>
    /// Compares only x and y against the given pair; v1.z is ignored.
    /// </summary>
    public static bool Compare(int comparisonOperator, Vector3 v1,float x,float y) {
        switch ((TriggerComparisonOperator)comparisonOperator) {
            case TriggerComparisonOperator.EQUALS:
                return v1.x == x && v1.y==y;
            case TriggerComparisonOperator.NOT_EQUAL_TO:
                return v1.x != x || v1.y != y;
        }
        Debug.LogWarning("Failed! : Using the comparison operator can not be used in the calculation.");
        return false;
    }
    public static EvriViaUnit GetUnit(int idx) {
        return EvriViaController.sharedInstance.GetUnit(idx);
    }
    /// <summary>
    /// Turns a level-dependent parameter list into concrete values. A string with "~" becomes a
    /// float scaled by level, and a string with "," becomes a string[]. Nested object[] and
    /// List&lt;object&gt; are converted by recursion, the list coming back as an array. result is
    /// the same array as param, so the caller's array is overwritten in place. Every element must
    /// be non-null, since GetType is called on each.
    /// </summary>
    public static object[] GetLevelParameter(object[] param, int level, int maxLevel) {
        object[] result = param;
        if (param != null) {
            for(int i=0; i<param.Length; i++) {
                if(param[i].GetType().Equals(typeof(string))) {
                    string tmpStr = param[i].ToString();
                    if (tmpStr.Contains("~")) {
                        result[i] = ObjectToFloat(tmpStr, level, maxLevel);
                    }else if (tmpStr.Contains(",")) {
                        result[i] = StringToArray(tmpStr);                        
                    } else {
                        result[i] = param[i];
                    }
                }else if(param[i].GetType().Equals(typeof(object[]))) {
                    result[i] = GetLevelParameter((object[])param[i], level, maxLevel);
                } else if (param[i].GetType().Equals(typeof(List<object>))) {
                    result[i] = GetLevelParameter(((List<object>)param[i]).ToArray(), level, maxLevel);
               } else {
                    result[i] = param[i];
                }
            }
        }

        return result;
    }
    static object[] StringToArray(string text) {
        string[] txtSplit = text.Split(',');
        return txtSplit;
    }
    //레벨에 따른 파라미터 계산하기
    public static float CalculateCurrentLevelValue(object[] value, float level, float maxLevel) {
        // Level is clamped to at least 1. The upper bound is 100, or 1 when maxLevel is 0, so with
        // maxLevel 0 every level behaves as level 1.
        level = Mathf.Clamp(level, 1, maxLevel == 0 ? 1 : 100);//공식에서 레벨은 1이 최소값
        float min = ObjectToFloat(value[0].ToString());
        float max = ObjectToFloat(value[1].ToString());
        if (max == 0) {
            return min;
        }
        // Linear step from min at level 1 to max at maxLevel. Example: min 10, max 100, maxLevel
        // 10, level 4 gives a step of 90 / 9 = 10, and 10 + 10 * 3 = 40. A max of 0 means a flat
        // value, so min is returned at any level.
        float avg = maxLevel > 1 ? (max - min) / (maxLevel - 1) : 0;
        return min + (avg * (level - 1));
    } public static float CalculateCurrentLevelValue(float min, float max, float level, float maxLevel) {
        level = Mathf.Clamp(level, 1, maxLevel == 0 ? 1 : 100);//공식에서 레벨은 1이 최소값

        if (max == 0) {
            return min;
        }
        float avg = maxLevel > 1 ? (max - min) / (maxLevel - 1) : 0;
        return min + (avg * (level - 1));
    }

    /// <summary>
    /// Decodes option as a small code: 1 is local and unit, 2 is unit, 3 is local and target, 4 is
    /// target. Odd values set local, so 5 sets only local and 0 sets none.
    /// </summary>
    public static void ParsePositionPointOptions(object[] obj, out bool local, out bool unit, out bool target) {
        int option = ObjectToInt(obj[0]);
        local = option % 2 == 1;
        unit = option == 1 || option == 2;
        target = option == 3 || option == 4;
    }
    //object[]안에 x,y,z값이 있다고가정
    public static Vector3[] ObjectToVector3List(EvriViaUnit unit, EvriViaUnit.TargetAreaInfo area, object[] obj) {
        List<Vector3> posList = new List<Vector3>();
        int option = ObjectToInt(obj[0]);
        Vector3 pos = new Vector3 (ObjectToFloat(obj[1]), ObjectToFloat(obj[2]), ObjectToFloat(obj[3]));
        bool local = false, unit2 = false, target = false;
        ParsePositionPointOptions(obj, out local, out unit2, out target);

        if (target) {
            EvriViaUnit[] hitUnits = unit.FindTargets(area, false);
            foreach (EvriViaUnit h in hitUnits) {
                posList.Add(h.cachedTransform.position + pos);
            }
        } else {
            if (unit2) {
                pos += unit.cachedTransform.position;
            }
            posList.Add(pos);
        }
        return posList.ToArray();
    }
    //object[]안에 x,y,z값이 있다고가정
    public static Vector3 ObjectToVector3(EvriViaUnit unit, object[] obj) {
        Vector3 pos = new Vector3 (ObjectToFloat(obj[1]), ObjectToFloat(obj[2]), ObjectToFloat(obj[3]));
        if (unit != null) {
            pos += unit.cachedTransform.position;
        }
        return pos;
    }
    //레벨에 따른 파라미터 계산하기
    public static float ObjectToFloat(object obj, float level, float maxLevel) {
        float min = 0, max=0;
        if (DivideByTilde(System.Convert.ToString(obj, CultureInfo.InvariantCulture), out min, out max)) {
            return CalculateCurrentLevelValue(min, max, level, maxLevel);
        }
        return min;
    }
    //레벨에 상관없이 숫자만 변환하기
    public static float ObjectToFloat(object obj) {
        float v = 0f;
        string str = System.Convert.ToString(obj, CultureInfo.InvariantCulture);
        
        if (str.Contains("%")) {
            str= str.Replace("%", string.Empty);
            v = float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
            v /= 100;
        } else {
            v = float.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f;
        }
        
        return v;
    }
    /// <summary>
    /// For a range, only the part before "~" is used, so "3~7" gives 3. Text that does not parse as
    /// an int gives 0. obj must be non-null, since ToString is called on it.
    /// </summary>
    public static int ObjectToInt(System.Object obj) {
        if (obj.ToString().Contains("~")) {
            string[] strs = obj.ToString().Split('~');
            int t;
            t = (int.TryParse(strs[0].ToString(), out t) ? t : 0);
            return t;
        }
        int v;
        v = (int.TryParse(obj.ToString(), out v) ? v : 0);
        return v;
    }
    //object값으로 넘어온 수치를 ~로 나눠서 min max값을 구해준다. 숫자만으로되어있으면 min에 min값으로 넣어줌
    public static bool DivideByTilde(string original, out float first, out float second) {
        first = second = 0;
        if (string.IsNullOrEmpty(original))
            return false;

        original = RemoveCharacter(original," ");
        if (original.Contains("~")) {
            first = ObjectToFloat(original.Split('~')[0]);
            second = ObjectToFloat(original.Split('~')[1]);
        }else {
            first = ObjectToFloat(original);
        }
        
        return true;
    }
    public static string RemoveCharacter(string original,string character) {
        if (original.Contains(character)) {
            original = original.Replace(character, string.Empty);
        }
        return original;
    }
    //hit trigger용
    public static EvriViaUnit.SkillAttackInfo GetSkillAttackInfo(object[] param) {
        EvriViaUnit.SkillAttackInfo result = new EvriViaUnit.SkillAttackInfo();
        result.damage = ObjectToFloat(param[0]);
        result.attackType = (CytaTec.AttackType)(byte)param[1];
        result.targetArea.party = (EvriViaUnit.TargetAreaInfo.Party)(int)param[2];
        result.targetArea.target = (EvriViaUnit.TargetAreaInfo.Target)(int)param[3];
        result.targetArea.area = (EvriViaUnit.TargetAreaInfo.Area)(int)param[4];
        result.targetArea.sizeValue1 = ObjectToFloat(param[5]);
        result.targetArea.sizeValue2 = ObjectToFloat(param[6]);
        if (param.Length > 7)
            result.trueDamage = ObjectToFloat(param[7]);
        return result;
    }
    /// <summary>
    /// Same as the array overload, but with an element type inserted at index 2, which moves every
    /// later field along by one. True damage is read from index 8 when it is present.
    /// </summary>
    public static EvriViaUnit.SkillAttackInfo GetSkillAttackInfo(List<object> param) {
        EvriViaUnit.SkillAttackInfo result = new EvriViaUnit.SkillAttackInfo();
        result.damage = ObjectToFloat(param[0]);
        result.attackType = (CytaTec.AttackType)(byte)param[1];
        result.elementType = (CytaTec.ElementType)(byte)param[2];
        result.targetArea.party = (EvriViaUnit.TargetAreaInfo.Party)(int)param[3];
        result.targetArea.target = (EvriViaUnit.TargetAreaInfo.Target)(int)param[4];
        result.targetArea.area = (EvriViaUnit.TargetAreaInfo.Area)(int)param[5];
        result.targetArea.sizeValue1 = ObjectToFloat(param[6]);
        result.targetArea.sizeValue2 = ObjectToFloat(param[7]);
        if (param.Count > 8)
            result.trueDamage = ObjectToFloat(param[8]);
        return result;
    }
    /// <summary>
    /// damage and trueDamage are [min, max] pairs, interpolated by level through the object[]
    /// overload. area uses the list layout above, with index 0 ignored here because the damage
    /// comes from the pairs.
    /// </summary>
    public static EvriViaUnit.SkillAttackInfo GetSkillAttackInfo(string[] damage, string[] trueDamage, List<object> area, int level, int maxLevel) {
        EvriViaUnit.SkillAttackInfo result = new EvriViaUnit.SkillAttackInfo();
        result.damage = CalculateCurrentLevelValue(damage, level,maxLevel);
        result.trueDamage = CalculateCurrentLevelValue(trueDamage, level, maxLevel);
        
        result.attackType = (CytaTec.AttackType)(byte)area[1];
        result.elementType = (CytaTec.ElementType)(byte)area[2];
        result.targetArea.party = (EvriViaUnit.TargetAreaInfo.Party)(int)area[3];
        result.targetArea.target = (EvriViaUnit.TargetAreaInfo.Target)(int)area[4];
        result.targetArea.area = (EvriViaUnit.TargetAreaInfo.Area)(int)area[5];
        result.targetArea.sizeValue1 = ObjectToFloat(area[6]);
        result.targetArea.sizeValue2 = ObjectToFloat(area[7]);
        return result;
    }
    /// <summary>
    /// Accepts either a number such as "3" or an enum member name, which is converted to that
    /// member's int value. An unknown name makes Enum.Parse throw.
    /// </summary>
    public static int GetEnumIndex(System.Type enumType,object value) {
        int id = 0;
        if (!int.TryParse(value.ToString(), out id)) {
            id = (int)System.Enum.Parse(enumType, value.ToString());
        }
        return id;
    }
    public bool ContinuousProcessing(TriggerFunction function, object[] param) {
        return true;
    }
    public bool BatchProcessing(TriggerFunction function, object[] param) {
        return true;
    }
    /// <summary>
    /// Coroutine that spawns a resource by name and destroys it after duration seconds of scaled
    /// game time. It must be run with StartCoroutine on a live instance.
    /// </summary>
    public IEnumerator CreateAutoDestroyObject(
    string name,
    Vector3 position,
    Quaternion rotation,
    float duration
    ) {
        GameObject go = Instantiate(EvriViaResourceManager.Load<GameObject>(name), position, rotation) as GameObject;
        yield return new WaitForSeconds(duration);
        Destroy(go);
    }
    public IEnumerator CreateAutoDestroyObject(
    string name,
    float delay,
    Vector3 position,
    Quaternion rotation,
    float duration
    ) {
        // The delay runs before the object is spawned, so the object exists only during the later
        // duration.
        yield return new WaitForSeconds(delay);
        GameObject go = Instantiate(EvriViaResourceManager.Load<GameObject>(name), position, rotation) as GameObject;
        yield return new WaitForSeconds(duration);
        Destroy(go);
    }

    public static float GetDistance(Vector3 a, Vector3 b) {
        return (a - b).magnitude;
    }
    /// <summary>
    /// Waits in real time, polling once per frame, so it keeps running even when Time.timeScale is
    /// 0.
    /// </summary>
    public static IEnumerator WaitForRealSeconds(float time) {
        float start = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup < start + time) {
            yield return null;
        }
    }

    //시작점 현제, 끝 이동 방향, 다녀올 거리
    public static Vector3 GetPointInSquare(Vector3 from, Vector3 to, Vector3 center, float radius) {
        // Extends the line from "from" towards "to" until it reaches the square [-radius, radius]
        // on its main axis (the center argument is not read). Example: from the origin towards (1,
        // 0, 0.5) with radius 2, x dominates, t = 2 and the point is (2, y, 1). The clamp keeps
        // the other axis inside the square, and y is taken from "from".
        Vector3 heading = to - from;

        float horizontalA = Mathf.Abs(heading.x);
        float verticalA = Mathf.Abs(heading.z);

        float t = 0f;
        if(horizontalA > verticalA) {
            t = (radius * (heading.x / horizontalA) - from.x) / heading.x;
        } else {
            t = (radius * (heading.z / verticalA) - from.z) / heading.z;
        }

        Vector3 pos = from + (heading * t);

        pos.x = Mathf.Clamp(pos.x, -radius, radius);
        pos.z = Mathf.Clamp(pos.z, -radius, radius);
        pos.y = from.y;

        return pos;
    }
    public static Vector3 GetPointInCircle(Vector3 from, Vector3 to, Vector3 center, float radius) {
        float x1 = from.x;
        float y1 = from.z;
        float x2 = to.x;
        float y2 = to.z;

        // A vertical line (equal x, different z) has no slope, so z is taken directly from the
        // circle x² + z² = r², on the side the movement heads towards.
        if (x2 == x1 && y2 != y1) {
            float zRoot = Mathf.Sqrt((radius * radius) - (x1 * x1));
            Vector3 vPos = from;
            vPos.z = (y2 - y1) < 0f ? -zRoot : zRoot;
            return vPos;
        }

        //기울기
        float grad = x2 != x1 ? (y2 - y1) / (x2 - x1) : 0;
        //포물선 a b c 각 balance 값
        float balanceA = (grad * grad) + 1f;
        // Substitutes z = grad * (x - x1) + z1 into x² + z² = r², which gives the quadratic A x² +
        // B x + C = 0. Its two roots are the two crossing points.
        float balanceB = 2 * grad * ((-grad * x1) + y1);
        float balanceC = ((-grad * x1) + y1) * ((-grad * x1) + y1) - (radius * radius);
        //x값으로 2개의 solution이 나옴(시작위치에서 가까운 -> 먼쪽 좌표)
        float distance1 = ((-balanceB + Mathf.Sqrt((balanceB * balanceB) - (4f * balanceA * balanceC))) / (2f * balanceA));
        float posY1 = grad * distance1 - (grad * x1) + y1;
        float distance2 = ((-balanceB - Mathf.Sqrt((balanceB * balanceB) - (4f * balanceA * balanceC))) / (2f * balanceA));
        float posY2 = grad * distance2 - (grad * x1) + y1;



        int flag = 1;
        Vector3 heading = to - from;

        // Chooses the crossing that lies in the direction of travel. Example: from the origin
        // towards (1, 0, 1) with radius 2, the roots are ±1.414. Heading.x is positive and the
        // second root lies behind, so the first is chosen, giving (1.414, y, 1.414).
        if (heading.x != 0f && distance2 * distance1 < 0f) {
            if(heading.x < 0f && (distance2 - x1) < 0f) {
                flag = 2;
            } else if (heading.x > 0f && (distance2 - x1) > 0f) {
                flag = 2;
            } else {
                flag = 1;
            }
        } else {
            if(heading.z < 0f && (posY2 - y1) < 0f) {
                flag = 2;
            } else if (heading.z > 0f && (posY2 - y1) > 0f) {
                flag = 2;
            } else {
                flag = 1;
            }
        }

        Vector3 pos = from;
        pos.x = flag == 1 ? distance1 : distance2;
        pos.z = flag == 1 ? posY1 : posY2;

        return pos;
    }
	//시점으로 부터 특정 거리의 point를 계산함.
	public static Vector3 GetPointOfLookAt(Vector3 from, Vector3 look, float distance) {
		Vector3 pos = Vector3.zero;

		// Works on the XZ plane only. look is flattened, normalised, and "from" is moved distance
		// units along it, keeping from.y.
		look.y = 0;

		float _mag = Mathf.Sqrt(look.x * look.x + look.z * look.z);
		Vector3 vDir = look / _mag;

		pos = from + vDir * distance;

		return pos;
	}
}

///////////////////////////////////////////////////////////////////////////////
//WaitForSecondsRealtime, available in 5.4 and later. https://forum.unity3d.com/threads/waitforsecondsrealtime.300300/
public sealed class WaitForRealSeconds : CustomYieldInstruction {
    /// <summary>
    /// Seconds still left, reduced by each frame's unscaled delta whenever Unity polls keepWaiting.
    /// </summary>
    private float _targetTime;
    // internal state
    private readonly float _endTime;

    public WaitForRealSeconds(float seconds) {
        _targetTime = seconds;
        _endTime = Time.realtimeSinceStartup + seconds;
    }

    /// <summary>
    /// Unity polls this once per frame while the coroutine waits. Because it subtracts
    /// unscaledDeltaTime, the wait ignores Time.timeScale and still ends when the game is paused
    /// with a time scale of 0.
    /// </summary>
    public override bool keepWaiting { get { _targetTime -= Time.unscaledDeltaTime; return _targetTime > 0; } }
}
