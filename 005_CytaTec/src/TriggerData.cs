/*
 * Describes trigger functions as plain data and groups them. TriggerData classifies one function
 * from its class name and keeps its method name and parameter array. TriggerDataSet is an ordered
 * list of these that TriggerBase walks in order, and SkillTriggerDataSet adds skill settings on
 * top.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

// TriggerFunctionType (EVENT, CONDITION, ACTION) is declared in TriggerEnums.cs.
/// <summary>
/// The type is taken from the class name by a case-insensitive substring check: "event" comes
/// first, then "condition", and anything else is an action.
/// </summary>
public class TriggerData : UnityEngine.Object
{
    TriggerFunctionType _type;
    string _methodName = string.Empty;
    object[] _parameters;

    public TriggerData(object className, object methodName, object[] param)
    {
        // Example: the class name "SkillEventCondition" becomes EVENT, because the event check
        // runs first.
        if (className.ToString().ToUpper().Contains("event".ToUpper()))
        {
            _type = TriggerFunctionType.EVENT;
        }
        else if (className.ToString().ToUpper().Contains("condition".ToUpper()))
        {
            _type = TriggerFunctionType.CONDITION;
        }
        else
        {
            _type = TriggerFunctionType.ACTION;
        }

        _methodName = methodName.ToString();
        // The array reference is stored as given, so later changes the caller makes to the array
        // show up here.
        _parameters = param;
    }

    public TriggerFunctionType GetFuntionType()
    {
        return _type;
    }

    public string GetMethodName()
    {
        return _methodName;
    }

    public object[] GetParameters()
    {
        return _parameters;
    }
}

public class TriggerDataSet
{
    List<TriggerData> _triggerData;

    public TriggerDataSet()
    {
        _triggerData = new List<TriggerData>();
    }

    public List<TriggerData> GetTriggerDataList()
    {
        // Returns the live list, so callers can add to it or clear it directly.
        return _triggerData;
    }

    public void AddTriggerDataList(TriggerData data)
    {
        _triggerData.Add(data);
    }
}

public class SkillTriggerDataSet : TriggerDataSet
{
    public string name = string.Empty;
    public string dialog = string.Empty;
    public string icon = string.Empty;
    public int level = 1;
    public int maxLevel = 1;
    public float cooldown = 0;
    public float movable = 0;
    public float cost = 0;
    public float waitingTime = -1;
    public int id = 0;
    public int characterIdx = 0;
    public bool isActiveSkill;
    public int[] skillPhases = new int[0];

    public SkillTriggerDataSet()
    {
        // Reassigns level, name, icon, id and characterIdx to the values their initializers
        // already gave.
        level = 1;
        name = string.Empty;
        icon = string.Empty;
        id = 0;
        characterIdx = 0;
    }
}
