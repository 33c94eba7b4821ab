/// <summary>
/// Base contract requiring a readable and writable integer id, extended by GdStoreBase.
/// </summary>
public interface GdBase
{
	int id { get; set; }
}
