// Stands in for the platform plugin's device utilities (RENRELIAUtil): the country code comes from
// the system's region; the terms web view is an object with an "Agree" button and keeps its callback until answered.
using System.Globalization;

public class RENRELIAUtil
{
	public enum RENRELIAJogaResult
	{
		RENRELIA_JOGA_AGREED,
		RENRELIA_JOGA_ALREADY_AGREED,
	}

	public enum RENRELIAAgeRequirement
	{
		RENRELIA_ADULT,
		RENRELIA_ALREADY_AUTHENTICATED_AS_ADULT,
		RENRELIA_KID_PERMITTED_BY_PARENTS,
		RENRELIA_NOT_PERMITTED_BY_PARENTS,
	}

	public interface RENRELIAJogaWebViewCB
	{
		void onResult(RENRELIAJogaResult resultStatus);
	}

	public interface RENRELIAAlertViewWithAgeRequirementCB
	{
		void OnCheckResult(RENRELIAAgeRequirement ageRequirement);
	}

	public interface RENRELIAAlertViewWithToastTermsCB
	{
		void onCheckResult(bool isAgree);
	}

	/// <summary>
	/// The terms web view opened last and not yet answered; the user's answer is a call to its
	/// onResult.
	/// </summary>
	public static RENRELIAJogaWebViewCB PendingJogaWebView { get; private set; }

	public static string GetCountryCode()
	{
		return RegionInfo.CurrentRegion.TwoLetterISORegionName;
	}

	/// <summary>
	/// Shows the terms as an object "JogaWebView" whose button "Agree" (a tap) answers RENRELIA_JOGA_AGREED and
	/// closes it.
	/// </summary>
	public static void JogaWebView(RENRELIAJogaWebViewCB callback)
	{
		PendingJogaWebView = callback;
		var view = new UnityEngine.GameObject("JogaWebView");
		var agree = new UnityEngine.GameObject("Agree");
		agree.transform.parent = view.transform;
		agree.AddComponent<UnityEngine.BoxCollider>();
		UIEventListener.Get(agree).onClick = go => {
			UnityEngine.Object.Destroy(view);
			PendingJogaWebView = null;
			callback.onResult(RENRELIAJogaResult.RENRELIA_JOGA_AGREED);
		};
	}
}
