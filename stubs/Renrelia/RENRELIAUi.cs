// Stands in for the platform plugin's UI launcher (RENRELIAUiFactory, RENRELIAUiLauncher): no
// view is shown; launched UIs are kept, in order, and logged with their parameters (a web view's "weburl").
using System.Collections.Generic;

public class RENRELIAUiUri
{
	public string Name { get; private set; }
	public Dictionary<string, string> Parameters { get; private set; }

	public RENRELIAUiUri(string name)
	{
		Name = name;
		Parameters = new Dictionary<string, string>();
	}

	public void SetParameter(string key, string value)
	{
		Parameters[key] = value;
	}
}

public static class RENRELIAUiFactory
{
	public static RENRELIAUiUri GetUiUri(string name)
	{
		return new RENRELIAUiUri(name);
	}
}

public class RENRELIAUiLauncher
{
	private static readonly RENRELIAUiLauncher instance = new RENRELIAUiLauncher();

	public List<RENRELIAUiUri> Launched { get; private set; }

	private RENRELIAUiLauncher()
	{
		Launched = new List<RENRELIAUiUri>();
	}

	public static RENRELIAUiLauncher GetInstance()
	{
		return instance;
	}

	public void Launch(RENRELIAUiUri uri)
	{
		Launched.Add(uri);
		UnityEngine.Debug.Log("RENRELIAUiLauncher: " + uri.Name + " " + string.Join(" ", System.Linq.Enumerable.Select(uri.Parameters, p => p.Key + "=" + p.Value)));
	}
}
