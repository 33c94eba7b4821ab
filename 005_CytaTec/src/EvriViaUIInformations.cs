/*
 * Builds a one-line label from the server type, version and revision, in the form "Dev
 * v<version>(r<revision>)" followed by a fixed suffix.
 */
using UnityEngine;
using System.Text;


public class EvriViaUIInformations : EvriViaUI {
	
	
    public UILabel label;
	
	
    public override EvriViaUI.Layer layer { get { return EvriViaUI.Layer.Common; } }

	public override void InitData()
	{
		base.InitData();

        StringBuilder sb = new StringBuilder();
        string serverType = EvriViaConfiguration.server.ToString();
		// Only the end of the server type name is checked, in this order; a name that matches none
		// of the suffixes is shown as "Live".
		if (serverType.EndsWith("TestServer"))
		{
			sb.Append("Test");
		}
		else if (serverType.EndsWith("DevServer"))
		{
			sb.Append("Dev");
		}
		else if (serverType.EndsWith("AlphaServer"))
		{
			sb.Append("Alpha");
		}
		else if (serverType.EndsWith("BetaServer"))
		{
			sb.Append("Beta");
		}
		else if (serverType.EndsWith("LiveServer"))
		{
			sb.Append("Live");
		}
		else if (serverType.EndsWith("InServer"))
		{
			sb.Append("Inserver");
		}
		else
		{
			sb.Append("Live");
		}
		sb.Append(" v");
		sb.Append(EvriViaConfiguration.version);
		sb.Append("(r");
		sb.Append(EvriViaConfiguration.revision);
		sb.Append(")");
		sb.Append(" Beltelin Entertainment");
		label.text = sb.ToString();
    }
}
