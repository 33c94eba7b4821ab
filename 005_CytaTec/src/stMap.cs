/// <summary>
/// Pairs an object identifier string with a signed byte use flag.
/// </summary>
public struct stMap
{
    public string objID;
    public sbyte isUse;

    public stMap (string objID, sbyte isUse){
        this.objID = objID;
        this.isUse = isUse;
    }
}
