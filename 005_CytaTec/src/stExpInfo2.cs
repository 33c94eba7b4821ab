/*
 * Drives one unit's exp gauge: AddExp runs once per frame, moving nowExp by gaugeSpeed and
 * deltaTime toward destLevel and destExp. Each level passed spawns a level-up animation, and the
 * fill and percent update until the target is reached.
 */
using UnityEngine;

internal class stExpInfo2
{
    public UISprite spriteGauge;
    public UILabel labelLevel;
    public UILabel labelCnt;
	public UILabel labelPercent;

    public int nowLevel;
    public float nowExp;
    public GdUnitLevelExp nowDataExp;
    
    public int destLevel;
    public float destExp;

    public float gaugeSpeed;
    public int itemcnt;

    public GoTween tween;

    Vector3 _vLevelupAniPos = new Vector3(0f, -82f, 0f);

    /// <summary>
    /// Snaps to the target once both level and exp reach it.
    /// </summary>
    bool IsOver()
    {
        if(nowLevel >= destLevel &&
            nowExp >= destExp)
        {
            nowLevel = destLevel;
            nowExp = destExp;
            
            return true;
        }

        return false;
    }

    public bool AddExp()
    {
        nowExp += Time.deltaTime * gaugeSpeed;
        bool isOver = false;

        long expBack = 0;
        // Cumulative exp at the end of the previous level, where the gauge starts; the table must
        // hold nowLevel - 1.
        expBack = DataManager.instance.GdUnitLevelExpInfo[nowLevel - 1].needExpSum;

        if (nowExp > nowDataExp.needExpSum)
        {
            nowLevel++;
            expBack = DataManager.instance.GdUnitLevelExpInfo[nowLevel - 1].needExpSum;

            // Passing the target level clamps to the target, draws once and stops.
            if (nowLevel > destLevel)
            {
                IsOver();
                expBack = DataManager.instance.GdUnitLevelExpInfo[nowLevel - 1].needExpSum;
                nowDataExp = DataManager.instance.GdUnitLevelExpInfo[nowLevel];
                SetSprite(expBack);
                return false;
            }

            labelLevel.text = string.Format("Lv{0}", nowLevel);

            GameObject goTemp = null;
            float fTemp = 0f;

            // The level-up animation is destroyed 0.05 s after its clip ends.
            goTemp = NGUITools.AddChild(spriteGauge.transform.parent.gameObject, EvriViaResourceManager.Load("UI/Inventory/Obj_LevelUp_Ani") as GameObject);
            goTemp.transform.localPosition = _vLevelupAniPos;
            fTemp = goTemp.GetComponent<Animation>().clip.length;
            GameObject.Destroy(goTemp, fTemp + 0.05f);
        }
        nowDataExp = DataManager.instance.GdUnitLevelExpInfo[nowLevel];
        

        isOver = IsOver();

        if (nowExp == 0f)
        {
            spriteGauge.fillAmount = 0f;
        }
        else
        {
            SetSprite(expBack);
        }

        if(isOver)
        {
            labelLevel.text = string.Format("Lv{0}", nowLevel);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Fill is progress within the current level: expBack 300, needExpSum 500 and nowExp 400 give
    /// 0.5, shown as "50%". Level 1 is measured from 0.
    /// </summary>
    void SetSprite(long expBack)
    {
        float gauge = 0f;
        
        if (nowLevel != 1)
            gauge = (nowExp - expBack) / (nowDataExp.needExpSum - expBack);
        else
            gauge = (nowExp) / (nowDataExp.needExpSum);

        spriteGauge.fillAmount = gauge;
		labelPercent.text = string.Format("{0}%", (int)(gauge * 100f));
    }
}
