//컨텐츠 버튼 정보
public struct ContentButtonInfo
{
	public int id;
	public string contentName;
	private bool _isOpen;

	public string isOpen
	{
		get { return _isOpen.ToString(); }

		// Only the exact string "Y" opens the content; any other string closes it.
		set { _isOpen = value.Equals("Y"); }
	}

	public bool IsOpen()
	{
		return _isOpen;
	}
}
