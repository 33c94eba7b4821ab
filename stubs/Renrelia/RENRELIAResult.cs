// Stands in for the platform plugin's result type (RENRELIAResult): code 0 is success.

public class RENRELIAResult
{
	private readonly string message;
	private readonly int code;
	private readonly int detailCode;
	private readonly object data;

	public RENRELIAResult(string message, int code, int detailCode, object data)
	{
		this.message = message;
		this.code = code;
		this.detailCode = detailCode;
		this.data = data;
	}

	public bool IsSuccess()
	{
		return code == 0;
	}

	public int GetCode()
	{
		return code;
	}

	public string GetMessage()
	{
		return message;
	}

	public int GetDetailCode()
	{
		return detailCode;
	}
}
