/// <summary>
/// フォーメーション情報・user_formation 
/// </summary>
public struct UdFormation
{
    //フォーメーション・フラグ
    public int formationId;

    //フォーメーション最大レベル
    public int formationLevel;
}
