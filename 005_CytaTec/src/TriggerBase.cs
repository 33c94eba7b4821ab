/*
 * Builds and holds a trigger's event, condition and action function lists from a TriggerDataSet.
 * Init sorts each TriggerData by its function type and looks its method name up on the matching
 * object from the shared controller's TriggerManager. Each delegate that is found is wrapped in a
 * TriggerFunction owned by this instance, and names that resolve to null are dropped. Repetition
 * is a single flag that Init sets and that subclasses may override through SetRepeat.
 */
using UnityEngine;
using System.Collections.Generic;

// DelegateFunction (TriggerFunction, object[]) -> bool is declared in CommonDefine.cs.
public delegate object Callback(object[] param = null);

public class TriggerBase
{
    /// <summary>
    /// Within each list, entries keep the order of the data set. The lists stay null until Init
    /// runs.
    /// </summary>
    protected List<TriggerFunction> _eventFunctions;
    protected List<TriggerFunction> _conditionFunctions;
    protected List<TriggerFunction> _actionFunctions;

    protected bool _isRepeat;

    public TriggerBase(TriggerDataSet data)
    {
        // With null data the lists are left null, so Init must be called before anything reads
        // them.
        if (data != null)
            Init(data);
    }

    public void Init(TriggerDataSet data)
    {
        _isRepeat = true;

        // Calling Init again replaces all three lists, which drops every function built earlier.
        _eventFunctions = new List<TriggerFunction>();
        _conditionFunctions = new List<TriggerFunction>();
        _actionFunctions = new List<TriggerFunction>();

        // EvriViaController.sharedInstance must already exist, since its triggerManager supplies
        // the lookup objects.
        TriggerManager manager = EvriViaController.sharedInstance.triggerManager;

        foreach (TriggerData skillFunc in data.GetTriggerDataList())
        {
            switch (skillFunc.GetFuntionType())
            {
                case TriggerFunctionType.EVENT:
                    DelegateFunction eventFunc = TriggerUtility.GetDelegateFunction(
                                                    manager.GetTriggerEvent(),
                                                    skillFunc.GetMethodName()
                                                );

                    if (eventFunc != null)
                        _eventFunctions.Add(ConvertDataToFunction(eventFunc, skillFunc));
                    break;

                case TriggerFunctionType.CONDITION:
                    DelegateFunction conditionFunc = TriggerUtility.GetDelegateFunction(
                                                    manager.GetTriggerCondition(),
                                                    skillFunc.GetMethodName()
                                                );

                    if (conditionFunc != null)
                        _conditionFunctions.Add(ConvertDataToFunction(conditionFunc, skillFunc));
                    break;

                case TriggerFunctionType.ACTION:
                    DelegateFunction actionFunc = TriggerUtility.GetDelegateFunction(
                                                    manager.GetTriggerAction(),
                                                    skillFunc.GetMethodName()
                                                );

                    if (actionFunc != null)
                        _actionFunctions.Add(ConvertDataToFunction(actionFunc, skillFunc));
                    break;

                default:
                    break;
            }
        }

        // SetRepeat is virtual. When Init runs from the constructor, a subclass override therefore
        // executes before the subclass constructor body.
        SetRepeat(true);
    }

    public TriggerFunction ConvertDataToFunction(DelegateFunction func, TriggerData trigger)
    {
        // TriggerFunction casts this owner to EvriViaSkillBase, so any other TriggerBase subclass
        // throws InvalidCastException here.
        return new TriggerFunction(this, func, trigger.GetParameters());
    }

    public virtual void SetRepeat(bool repeat = true)
    {
        _isRepeat = repeat;
    }

    public bool IsRepeat()
    {
        return _isRepeat;
    }
}
