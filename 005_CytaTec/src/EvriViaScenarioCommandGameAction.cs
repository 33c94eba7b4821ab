/*
 * Executes a list of game-side actions in list order. Each string is split into a function name
 * and a parameter string and dispatched to one private handler per name. Handlers parse their own
 * parameters and resolve unit selectors through EvriViaScenarioCommandManager.GetTargetUnits. They
 * then change state on EvriViaController.sharedInstance: formation movement, drag limits and
 * accepted unit ids on the play manager, or emphasis, camera zoom and auto focus on the game
 * director, or they set flags on the selected units directly. Because actions run in sequence, a
 * later action sees state left by an earlier one, for example limitmovedrag followed by
 * acceptmovedrag.
 */
using System.Collections.Generic;
using System.Globalization;

using UnityEngine;

/// <summary>
/// ゲーム本編操作系のシナリオコマンド
/// </summary>
public class EvriViaScenarioCommandGameAction : EvriViaScenarioEvent
{
    /// <summary>
    /// Raw action strings in call form, as the usage texts in the error logs show, for example
    /// moveformation(x,y,z). Parse fills this array and maps null list items to empty strings.
    /// </summary>
    public string[] actions = new string[0];

    public EvriViaScenarioCommandGameAction()
    {
    }

    public override void Run()
    {
        if (this.actions == null || this.actions.Length == 0)
        {
            return;
        }

        for (int i = 0; i < this.actions.Length; i++)
        {
            string action = this.actions[i];
            // An empty entry ends the whole Run, so no action after it in the list is executed.
            if (string.IsNullOrEmpty(action))
            {
                return;
            }

            string funcStr;
            string parametersStr;
            EvriViaScenarioCommandManager.SplitFuncNameAndParameters(action, out funcStr, out parametersStr);
            // The switch compares exactly against lowercase literals. An unknown name is ignored,
            // and the loop goes on to the next action.
            switch (funcStr)
            {
                case "moveformation": { this._MoveFormation(parametersStr); } break;
                case "moveforward": { this._MoveForward(parametersStr); } break;
                case "attack": { this._Attack(parametersStr); } break;
                case "stop": { this._Stop(parametersStr); } break;
                case "die": { this._Die(parametersStr); } break;
                case "invincible": { this._Invincible(parametersStr); } break;
                case "durable": { this._Durable(parametersStr); } break;
                case "ignorestun": { this._IgnoreStun(parametersStr); } break;
                case "npcresisttype": { this._NPCResistType(parametersStr); } break;
                case "ignoresnare": { this._IgnoreSnare(parametersStr); } break;
                case "emphasize": { this._Emphasize(parametersStr); } break;
                case "limitmovedrag": { this._LimitMoveDrag(parametersStr); } break;
                case "limitmovedragend": { this._LimitMoveDragEnd(parametersStr); } break;
                case "limitmovedragendpos": { this._LimitMoveDragEndPos(parametersStr); } break;
                case "limitmovedragendoffset": { this._LimitMoveDragEndOffset(parametersStr); } break;
                case "limitmovedragend2": { this._LimitMoveDragEnd2(parametersStr); } break;
                case "limitmovedragendtargetunit": { this._LimitMoveDragEndTargetUnit(parametersStr); } break;
                case "limitskilldrag": { this._LimitSkillDrag(parametersStr); } break;
                case "acceptmovedrag": { this._AcceptMoveDrag(parametersStr); } break;
                case "acceptskilldrag": { this._AcceptSkillDrag(parametersStr); } break;
                case "endunitcontrol": { this._EndUnitControl(parametersStr); } break;
                case "cancelunitcontrol": { this._CancelUnitControl(parametersStr); } break;
                case "camerazoomby": { this._CameraZoomBy(parametersStr); } break;
                case "autofocusbattle": { this._AutoFocusBattle(parametersStr); } break;
                default: break;
            }
        }
    }

    /// <summary>
    /// Moves the formation to a target point and decides whether obstruction is forbidden. It
    /// accepts one element that is either a vector or a focus-area name, two elements whose first
    /// starts with "vec" followed by a bool, or three elements read as x,y,z. In the one-element
    /// and three-element forms, forbidsObstruction copies battleUIManager.isHoldMove.
    /// </summary>
    private void _MoveFormation(string parametersStr)
    {
        if (EvriViaController.sharedInstance == null)
        {
            return;
        }

        var target = Vector3.zero;
        string[] elems = null;
        bool forbidsObstruction = false;

        bool isValidCommand = false;

        // If SplitParameters fails, the method does nothing and logs nothing.
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems))
        {
            if (elems.Length == 1)
            {
                if (EvriViaScenarioCommandManager.ParseVector3(elems[0], out target))
                {
                    isValidCommand = true;
                    forbidsObstruction = EvriViaController.sharedInstance.battleUIManager.isHoldMove;
                }
                else
                {
                    var type = EvriViaScenarioUI.FocusType.None;
                    Vector3 pos;
                    Vector2 size;
                    bool forUISpace;
                    // Only tried when the single element is not a vector; a name that matches no
                    // focus area leaves isValidCommand false, so nothing moves.
                    if (EvriViaScenarioCommandManager.GetFocusArea(elems[0], out type, out pos, out size, out forUISpace))
                    {
                        if (!forUISpace)
                        {
                            // An area outside UI space is treated as a screen position and
                            // converted with the main camera, whose ScreenToWorldPoint reads pos.z
                            // as the distance from the camera.
                            target = Camera.main.ScreenToWorldPoint(pos);
                        }
                        else
                        {
                            target = pos;
                        }
                        forbidsObstruction = EvriViaController.sharedInstance.battleUIManager.isHoldMove;
                        isValidCommand = true;
                    }
                }
            }
            else if (elems.Length == 2 && elems[0].StartsWith("vec"))
            {
                if (EvriViaScenarioCommandManager.ParseVector3(elems[0], out target))
                {
                    // If the second element is not a valid bool, TryParse sets forbidsObstruction
                    // to false and the move still runs.
                    bool.TryParse(elems[1], out forbidsObstruction);
                    isValidCommand = true;
                }
            }
            else if (elems.Length == 3)
            {
                // Here the whole parameter string is passed to ParseVector3, not a single element.
                if (EvriViaScenarioCommandManager.ParseVector3(parametersStr, out target))
                {
                    isValidCommand = true;
                    forbidsObstruction = EvriViaController.sharedInstance.battleUIManager.isHoldMove;
                }
            }
            else
            {
                // Reached for zero elements, for two elements whose first does not start with
                // "vec", and for four or more elements.
                Debug.LogError("moveformation() : Too few arguments. usage: moveformation(x,y,z), moveformation(vec,bool)");
            }
        }

        if (isValidCommand)
        {
            EvriViaController.sharedInstance.playManager.MoveFormation(target, forbidsObstruction, true);
        }
    }

    /// <summary>
    /// Every element except the last is a unit selector, and the last is a distance. For parameters
    /// a,b,3, units from "a" and "b" are collected, and each is sent to its current position plus
    /// its own forward vector times 3.
    /// </summary>
    private void _MoveForward(string parametersStr)
    {
        // Splits on raw commas instead of SplitParameters, so each selector is passed to
        // GetTargetUnits untrimmed.
        string[] elems = parametersStr.Split(',');
        if (elems.Length == 0)
        {
            Debug.LogError("moveforward() : No arguments. usage: moveforward([unit]...,[length])");
            return;
        }
        if (elems.Length == 1)
        {
            Debug.LogError("moveforward() : Few arguments (needs at least 2 but 1). usage: moveforward([unit]...,[length])");
            return;
        }

        var targetUnits = new List<EvriViaUnit>();
        // A selector that matches no unit adds nothing. If no selector matches, the loop below has
        // nothing to move and nothing is logged.
        for (int i = 0; i < elems.Length - 1; i++)
        {
            var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[i]);
            targetUnits.AddRange(units);
        }

        float dist;
        // InvariantCulture makes "1.5" parse the same way under any device locale. Surrounding
        // spaces are trimmed first.
        if (float.TryParse(elems[elems.Length - 1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out dist))
        {
            foreach (var target in targetUnits)
            {
                // The destination is computed once from the current transform. A distance of -2
                // gives a point two units behind the unit.
                target.Move(target.cachedTransform.position + target.cachedTransform.forward * dist, true);
            }
        }
        else
        {
            Debug.LogError(string.Format("moveforward() : Invalid last argument ({0}). usage: moveforward([unit]...,[length])", elems[elems.Length - 1]));
            return;
        }
    }

    /// <summary>
    /// Needs exactly two selectors. Every unit from the first selector attacks only the first unit
    /// returned for the second. An empty match on either side is logged before any attack starts.
    /// </summary>
    private void _Attack(string parametersStr)
    {
        string[] elems = parametersStr.Split(',');
        if (elems.Length == 2)
        {
            var attackers = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
            var enemies = EvriViaScenarioCommandManager.GetTargetUnits(elems[1]);
            if (attackers.Count == 0)
            {
                Debug.LogError(string.Format("attack() : Invalid argument ({0}).", elems[0]));
                return;
            }
            if (enemies.Count == 0)
            {
                Debug.LogError(string.Format("attack() : Invalid argument ({0}).", elems[1]));
                return;
            }
            foreach (var attacker in attackers)
            {
                attacker.Attack(enemies[0]);
            }
        }
        else if (elems.Length > 2)
        {
            Debug.LogError("attack() : Too many arguments. usage: attack([unit],[unit])");
        }
        else
        {
            Debug.LogError("attack() : Too few arguments. usage: attack([unit],[unit])");
        }
    }

    /// <summary>
    /// The whole parameter string is one selector. Each matched unit is stopped and then ordered to
    /// move to the position it already occupies.
    /// </summary>
    private void _Stop(string parametersStr)
    {
        var units = EvriViaScenarioCommandManager.GetTargetUnits(parametersStr);
        if (units.Count > 0)
        {
            foreach (var unit in units)
            {
                unit.Stop(true);
                unit.Move(unit.cachedTransform.position, true);
            }
        }
        else
        {
            Debug.LogError(string.Format("die() : Invalid argument({0}). usage: attack([unit],[unit])", parametersStr));
        }
    }

    /// <summary>
    /// The whole parameter string is one selector, and Die is called on every matched unit.
    /// </summary>
    private void _Die(string parametersStr)
    {
        var units = EvriViaScenarioCommandManager.GetTargetUnits(parametersStr);
        if (units.Count > 0)
        {
            foreach (var unit in units)
            {
                unit.Die();
            }
        }
        else
        {
            Debug.LogError(string.Format("die() : Invalid argument({0}). usage: attack([unit],[unit])", parametersStr));
        }
    }

    /// <summary>
    /// The first element selects units, and an optional second element is a bool that defaults to
    /// true. True starts the Durable crowd-control state and false ends it. Text that does not
    /// parse as a bool becomes false, so durable(x,yes) ends the state.
    /// </summary>
    private void _Durable(string parametersStr)
    {
        string[] elems = null;
        // A selector that matches no unit is silently ignored. Only a failed split or an empty
        // element list is logged.
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems) && elems.Length > 0)
        {
            bool isEnabled = true;

            if (elems.Length > 1)
            {
                bool.TryParse(elems[1], out isEnabled);
            }

            var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
            if (units.Count > 0)
            {
                foreach (var unit in units)
                {
                    if (isEnabled)
                    {
                        unit.StartCrowdControl(EvriViaUnit.CrowdControlType.Durable);
                    }
                    else
                    {
                        unit.EndCrowdControl(EvriViaUnit.CrowdControlType.Durable);
                    }
                }
            }
        }
        else
        {
            Debug.LogError(string.Format("durable() : Invalid argument({0}). usage: durable([unit](,[bool]))", parametersStr));
        }
    }

    /// <summary>
    /// Uses the same argument rules as durable, but writes isInvincible directly on each matched
    /// unit, so false clears it.
    /// </summary>
    private void _Invincible(string parametersStr)
    {
        string[] elems = null;
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems) && elems.Length > 0)
        {
            bool isInvincible = true;

            if (elems.Length > 1)
            {
                bool.TryParse(elems[1], out isInvincible);
            }

            var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
            if (units.Count > 0)
            {
                foreach (var unit in units)
                {
                    unit.isInvincible = isInvincible;
                }
            }
        }
        else
        {
            Debug.LogError(string.Format("invincible() : Invalid argument({0}). usage: invincible([unit](,[bool]))", parametersStr));
        }
    }

    /// <summary>
    /// Sets ignoresStun with the same one-or-two-argument rules and the same default of true.
    /// </summary>
    private void _IgnoreStun(string parametersStr)
    {
        string[] elems = null;
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems) && elems.Length > 0)
        {
            bool isEnabled = true;

            if (elems.Length > 1)
            {
                bool.TryParse(elems[1], out isEnabled);
            }

            var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
            if (units.Count > 0)
            {
                foreach (var unit in units)
                {
                    unit.ignoresStun = isEnabled;
                }
            }
        }
        else
        {
            Debug.LogError(string.Format("ignorestun() : Invalid argument({0}). usage: ignorestun([unit](,[bool]))", parametersStr));
        }
    }

    /// <summary>
    /// Requires exactly two elements. The integer is cast straight to CytaTec.NPCResistType, so any
    /// int is stored, including values that have no named member.
    /// </summary>
    private void _NPCResistType(string parametersStr)
    {
        string[] elems = null;
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems) && elems.Length == 2)
        {
            int resistType = 0;

            if (int.TryParse(elems[1], out resistType))
            {
                var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
                if (units.Count > 0)
                {
                    foreach (var unit in units)
                    {
                        unit.npcResistType = (CytaTec.NPCResistType)resistType;
                    }
                }
            }
            else
            {
                Debug.LogError(string.Format("npcresisttype() : Invalid argument({0}). usage: npcresisttype([unit],[int]))", elems[1]));
            }
        }
        else
        {
            Debug.LogError(string.Format("npcresisttype() : Invalid argument({0}). usage: npcresisttype([unit],[int]))", parametersStr));
        }
    }

    /// <summary>
    /// Writes ignoresMovementObstruction on each matched unit. It uses the same defaults as the
    /// other flag handlers, so an unparsable bool turns the flag off.
    /// </summary>
    private void _IgnoreSnare(string parametersStr)
    {
        string[] elems = null;
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems) && elems.Length > 0)
        {
            bool isEnabled = true;

            if (elems.Length > 1)
            {
                bool.TryParse(elems[1], out isEnabled);
            }

            var units = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);
            if (units.Count > 0)
            {
                foreach (var unit in units)
                {
                    unit.ignoresMovementObstruction = isEnabled;
                }
            }
        }
        else
        {
            Debug.LogError(string.Format("ignoresnare() : Invalid argument({0}). usage: ignoresnare([unit](,[bool]))", parametersStr));
        }
    }

    /// <summary>
    /// Collects units from every comma-separated selector into a set, so a unit matched twice is
    /// emphasized once. If nothing matches, tutorial emphasis is turned off instead.
    /// </summary>
    private void _Emphasize(string parametersStr)
    {
        string[] elems = parametersStr.Split(',');

        var emphUnits = new HashSet<EvriViaUnit>();
        foreach (var elem in elems)
        {
            var units = EvriViaScenarioCommandManager.GetTargetUnits(elem);
            foreach (var unit in units)
            {
                emphUnits.Add(unit);
            }
        }
        if (EvriViaController.sharedInstance != null)
        {
            if (emphUnits.Count > 0)
            {
                // The array is built from the HashSet, so its order need not follow the order of
                // the selectors.
                EvriViaController.sharedInstance.gameDirector.Emphasize_Tutorial_On(new List<EvriViaUnit>(emphUnits).ToArray());
            }
            else
            {
                EvriViaController.sharedInstance.gameDirector.Emphasize_Tutorial_Off();
            }
        }
    }

    /// <summary>
    /// Reads an integer flag in which any nonzero value, such as 2, turns the limit on. Turning the
    /// limit off also empties acceptedMoveDragUnits, so units accepted under an earlier limit are
    /// not carried into the next one.
    /// </summary>
    private void _LimitMoveDrag(string parameterStr)
    {
        int isLimited = 0;

        if (int.TryParse(parameterStr.Trim(), out isLimited))
        {
            if (EvriViaController.sharedInstance != null)
            {
                bool limited = (isLimited != 0);
                EvriViaController.sharedInstance.playManager.limitsMoveDrag = limited;
                if (!limited)
                {
                    EvriViaController.sharedInstance.playManager.acceptedMoveDragUnits.Clear();
                }
            }
        }
        else
        {
            Debug.LogError("limitmovedrag() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Sets limitsMoveDragEndPos from an integer flag in which any nonzero value means true. Text
    /// that does not parse changes nothing.
    /// </summary>
    private void _LimitMoveDragEnd(string parameterStr)
    {
        int isLimited = 0;

        if (int.TryParse(parameterStr.Trim(), out isLimited))
        {
            if (EvriViaController.sharedInstance != null)
            {
                bool limited = (isLimited != 0);
                EvriViaController.sharedInstance.playManager.limitsMoveDragEndPos = limited;
            }
        }
        else
        {
            Debug.LogError("limitmovedragend() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Sets limitsMoveDragTargetUnits from an integer flag, using the same zero and nonzero rule.
    /// </summary>
    private void _LimitMoveDragEnd2(string parameterStr)
    {
        int isLimited = 0;

        if (int.TryParse(parameterStr.Trim(), out isLimited))
        {
            if (EvriViaController.sharedInstance != null)
            {
                bool limited = (isLimited != 0);
                EvriViaController.sharedInstance.playManager.limitsMoveDragTargetUnits = limited;
            }
        }
        else
        {
            Debug.LogError("limitmovedragend() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Stores the vector in moveDragTargetPos, parsing the whole parameter string as one vector.
    /// </summary>
    private void _LimitMoveDragEndPos(string parameterStr)
    {
        Vector3 pos;
        if (EvriViaScenarioCommandManager.ParseVector3(parameterStr, out pos))
        {
            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.playManager.moveDragTargetPos = pos;
            }
        }
        else
        {
            Debug.LogError("limitmovedragendpos() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Stores the float in moveDragTargetPosOffset; like the distance in moveforward, it is parsed
    /// with InvariantCulture after trimming.
    /// </summary>
    private void _LimitMoveDragEndOffset(string parameterStr)
    {
        float offset = 0;

        if (float.TryParse(parameterStr.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out offset))
        {
            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.playManager.moveDragTargetPosOffset = offset;
            }
        }
        else
        {
            Debug.LogError("limitmovedragendoffset() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Replaces the accepted target ids instead of adding to them. The collection is cleared first,
    /// so a selector that matches nothing leaves it empty.
    /// </summary>
    private void _LimitMoveDragEndTargetUnit(string parameterStr)
    {
        var units = EvriViaScenarioCommandManager.GetTargetUnits(parameterStr);
        EvriViaController.sharedInstance.playManager.acceptedMoveDragTargetUnits.Clear();

        foreach (var unit in units)
        {
            EvriViaController.sharedInstance.playManager.acceptedMoveDragTargetUnits.Add(unit.id);
        }
    }

    /// <summary>
    /// Same integer-flag rule as limitmovedrag, but for skill drags. Turning the limit off clears
    /// acceptedSkillDragUnits.
    /// </summary>
    private void _LimitSkillDrag(string parameterStr)
    {
        int isLimited = 0;

        if (int.TryParse(parameterStr.Trim(), out isLimited))
        {
            if (EvriViaController.sharedInstance != null)
            {
                bool limited = (isLimited != 0);
                EvriViaController.sharedInstance.playManager.limitsSkillDrag = limited;
                if (!limited)
                {
                    EvriViaController.sharedInstance.playManager.acceptedSkillDragUnits.Clear();
                }
            }
        }
        else
        {
            Debug.LogError("limitskilldrag() : invalid argument " + parameterStr);
        }
    }

    /// <summary>
    /// Adds the ids of all matched units to acceptedMoveDragUnits without clearing it first, so
    /// repeated calls add up. The local set removes duplicates only within this call.
    /// </summary>
    private void _AcceptMoveDrag(string parameterStr)
    {
        var units = new HashSet<EvriViaUnit>();

        var elems = parameterStr.Split(',');
        foreach (var elem in elems)
        {
            var targetUnits = EvriViaScenarioCommandManager.GetTargetUnits(elem);
            foreach (var unit in targetUnits)
            {
                units.Add(unit);
            }
        }

        foreach (var unit in units)
        {
            EvriViaController.sharedInstance.playManager.acceptedMoveDragUnits.Add(unit.id);
        }
    }

    /// <summary>
    /// Same as acceptmovedrag, but adds ids to acceptedSkillDragUnits.
    /// </summary>
    private void _AcceptSkillDrag(string parameterStr)
    {
        var units = new HashSet<EvriViaUnit>();

        var elems = parameterStr.Split(',');
        foreach (var elem in elems)
        {
            var targetUnits = EvriViaScenarioCommandManager.GetTargetUnits(elem);
            foreach (var unit in targetUnits)
            {
                units.Add(unit);
            }
        }

        foreach (var unit in units)
        {
            EvriViaController.sharedInstance.playManager.acceptedSkillDragUnits.Add(unit.id);
        }
    }

    /// <summary>
    /// Takes two or three elements: a unit selector, an end position and an optional cancel bool.
    /// Only the first matched unit is used. Cancel text that does not parse counts as false.
    /// </summary>
    private void _EndUnitControl(string parametersStr)
    {
        string[] elems = null;
        bool succeeded = EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems);
        if (!succeeded)
        {
            Debug.LogError("endunitcontrol() : invalid parameters.");
            return;
        }

        // An unparsable position falls back to EvriViaSkillBase.defaultPosition. When the selector
        // matches no unit, a null unit is passed on to EndUnitControl.
        if (elems.Length >= 2 && elems.Length <= 3)
        {
            var targets = EvriViaScenarioCommandManager.GetTargetUnits(elems[0]);

            Vector3 endPos = Vector3.zero;
            if (!EvriViaScenarioCommandManager.ParseVector3(elems[1], out endPos))
            {
                endPos = EvriViaSkillBase.defaultPosition;
            }

            bool isCancel = false;
            if (elems.Length > 2)
            {
                bool.TryParse(elems[2], out isCancel);
            }

            EvriViaUnit targetUnit = null;
            if (targets != null && targets.Count > 0)
            {
                targetUnit = targets[0];
            }

            EvriViaController.sharedInstance.playManager.EndUnitControl(targetUnit, endPos, isCancel);
        }
        else if (elems.Length < 2)
        {
            Debug.LogError("endunitcontrol() : few arguments. usage: endunitcontrol([unit],[vec3](,[cancel]))");
        }
        else
        {
            Debug.LogError("endunitcontrol() : too many arguments. usage: endunitcontrol([unit],[vec3](,[cancel]))");
        }
    }

    /// <summary>
    /// Ignores its parameters. Unit control is cancelled first, and the current drag is ended
    /// afterwards.
    /// </summary>
    private void _CancelUnitControl(string parametersStr)
    {
        EvriViaController.sharedInstance.playManager.CancelUnitControl();
        EvriViaController.sharedInstance.playManager.EndDrag(true);
    }

    /// <summary>
    /// Needs a rate, a duration and a graph-type name. These can be followed by waits, default
    /// true, and forbidsAutoFixCamera, default false. Every value is checked before the director is
    /// called, so one bad element is logged and the camera is left untouched.
    /// </summary>
    private void _CameraZoomBy(string parametersStr)
    {
        string[] elems = null;
        if (EvriViaScenarioCommandManager.SplitParameters(parametersStr, out elems))
        {
            if (elems.Length >= 3)
            {
                float rate;
                float duration;
                CameraAnimGraphType graphType = CameraAnimGraphType.Linear;
                bool waits = true;
                bool forbidsAutoFixCamera = false;

                if (!float.TryParse(elems[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rate))
                {
                    Debug.LogError(string.Format("camerazoomby() : invalid argument ({0}). usage: camerazoomby([float],[float],[string](,[bool],[bool]))", elems[0]));
                    return;
                }
                if (!float.TryParse(elems[1], NumberStyles.Float, CultureInfo.InvariantCulture, out duration))
                {
                    Debug.LogError(string.Format("camerazoomby() : invalid argument ({0}). usage: camerazoomby([float],[float],[string](,[bool],[bool]))", elems[1]));
                    return;
                }

                // The graph name is lowercased first, so "EaseInOut" and "easeinout" both match;
                // any other name aborts the zoom.
                switch (elems[2].ToLower())
                {
                    case "linear": graphType = CameraAnimGraphType.Linear; break;
                    case "easein": graphType = CameraAnimGraphType.EaseIn; break;
                    case "easeout": graphType = CameraAnimGraphType.EaseOut; break;
                    case "easeinout": graphType = CameraAnimGraphType.EaseInOut; break;
                    default: Debug.LogError(string.Format("camerazoomby() : invalid argument ({0}). usage: camerazoomby([float],[float],[string](,[bool],[bool]))", elems[2])); return;
                }

                // Here an optional bool that does not parse is an error and stops the command,
                // instead of quietly becoming false.
                if (elems.Length >= 4 && !bool.TryParse(elems[3], out waits))
                {
                    Debug.LogError(string.Format("camerazoomby() : invalid argument ({0}). usage: camerazoomby([float],[float],[string](,[bool],[bool]))", elems[3]));
                    return;
                }
                if (elems.Length >= 5 && !bool.TryParse(elems[4], out forbidsAutoFixCamera))
                {
                    Debug.LogError(string.Format("camerazoomby() : invalid argument ({0}). usage: camerazoomby([float],[float],[string](,[bool],[bool]))", elems[4]));
                    return;
                }

                if (EvriViaController.sharedInstance != null)
                {
                    EvriViaController.sharedInstance.gameDirector.CameraZoomBy(rate, duration, graphType, waits, forbidsAutoFixCamera);
                }
            }
            else
            {
                Debug.LogError("camerazoomby() : too few arguments. usage: camerazoomby([float],[float],[string](,[bool],[bool]))");
            }
        }
        else
        {
            Debug.LogError("camerazoomby() : invalid arguments. usage: camerazoomby([float],[float],[string](,[bool],[bool]))");
        }
    }

    /// <summary>
    /// Any nonzero integer turns autoFocusBattle on, and zero turns it off. Text that does not
    /// parse is logged and changes nothing.
    /// </summary>
    private void _AutoFocusBattle(string parameterStr)
    {
        int isEnabled = 0;

        if (int.TryParse(parameterStr.Trim(), out isEnabled))
        {
            if (EvriViaController.sharedInstance != null)
            {
                EvriViaController.sharedInstance.gameDirector.autoFocusBattle = (isEnabled != 0);
            }
        }
        else
        {
            Debug.LogError(string.Format("autofocusbattle() : invalid argument ({0}). usage: autofocusbattle([int])", parameterStr));
        }
    }

    /// <summary>
    /// Only a List&lt;object&gt; value is read; a value of any other type leaves the existing array
    /// as it is. Null items become empty strings, which stop Run at that position.
    /// </summary>
    public override void Parse(Dictionary<string, object> dict)
    {
        base.Parse(dict);

        if (dict.ContainsKey("actions") && dict["actions"] != null)
        {
            List<object> array = dict["actions"] as List<object>;
            if (array != null)
            {
                this.actions = new string[array.Count];
                for (int i = 0; i < array.Count; i++)
                {
                    this.actions[i] = array[i] != null ? array[i].ToString() : string.Empty;
                }
            }
        }
    }

    public override Dictionary<string, object> ToDictionary()
    {
        var ret = base.ToDictionary();
        ret["actions"] = this.actions;
        return ret;
    }
}
