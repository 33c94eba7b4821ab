/// <summary>
/// Declares a trigger vocabulary: function roles, activation conditions, comparison and arithmetic
/// operators, target area shapes and coordinate reference points. Each enum counts up from 0
/// without gaps, so its values can index arrays sized to its member count.
/// </summary>
public enum TriggerActionTarget
{
    ATTACK_TARGET = 0,
    AREA_CIRCLE = 1,
    AREA_RECTANGLE = 2,
    AREA_SECTOR = 3,
    SPECIAL_TARGET = 4,
}

public enum TriggerActiveCondition
{
    MY_HEALTH = 0,
    TARGET_HEALTH = 1,
    PARTY_COUNT = 2,
    ENEMY_COUNT = 3,
    SAME_TARGET_COUNT = 4,
    ADJACENT_ENEMY_COUNT = 5,
}

public enum TriggerCalcuationOperator
{
    ADDITION = 0,
    SUBTRACTION = 1,
    MULTIPLICATION = 2,
    DIVISION = 3,
}

public enum TriggerComparisonOperator
{
    EQUALS = 0,
    NOT_EQUAL_TO = 1,
    LESS_THAN = 2,
    LESS_THAN_OR_EQUAL_TO = 3,
    GREATER_THAN = 4,
    GREATER_THAN_OR_EQUAL_TO = 5,
}

public enum TriggerFunctionType
{
    EVENT = 0,
    CONDITION = 1,
    ACTION = 2,
}

public enum TriggerPositionPoint
{
    WORLD = 0,
    UNIT_LOCAL = 1,
    UNIT_WORLD = 2,
    TARGET_LOCAL = 3,
    TARGET_WORLD = 4,
}
