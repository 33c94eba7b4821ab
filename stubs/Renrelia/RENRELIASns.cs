// Stands in for the SNS sign-in (Facebook's) that the platform plugin opens on the device: the person using the
// device is signed in to the SNS already, so it hands over that account's access token at once; the platform's web
// sign-in (the launching stand-in's /lh/auth) tells the account by it.
using System;

public static class RENRELIASns
{
	/// <summary>The SNS account signed in on this device: the person using the machine.</summary>
	public static string Account = Environment.UserName;

	public static string SignIn()
	{
		return Account;
	}
}
