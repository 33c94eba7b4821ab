public delegate bool DelegateFunction(TriggerFunction function, object[] param);
/// <summary>
/// None (0) is no drop; the drops start at 1. End is one past the last type, so valid drops are 1 to 6.
/// </summary>
public enum DropType
{
	None = 0,       // no drop.
	Item = 1,       // 아이템.
	Equip = 2,      // 장비.
	Dia = 3,        // 보석.
	Gold = 4,
	Unit = 5,       // 카드 아이템.
	Deign = 6,      // 기프트.
	End = 7,
}

public enum CameraType
{
    MainCamera,
    UICamera,
    CharacterCamera,
}

public enum CameraAnimGraphType
{
    Linear,         // starts at 0 and constantly increases until = 1.   
    EaseIn,         // starts slow and speeds up.       
    EaseOut,        // starts fast and slows down.      
    EaseInOut,      // starts slow, speeds up, then slows down again. 
}
