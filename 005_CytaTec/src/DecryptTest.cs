/*
 * Decodes the text asset with a fixed key through DataManager at start and shows the UTF-8 result
 * in a GUI field.
 */
using System.Text;
using UnityEngine;

public class DecryptTest : MonoBehaviour
{
	public TextAsset text;

	public string txt;

	private void Start()
	{
		byte[] bytes = DataManager.instance.Decode(this.text.bytes, "DECRYPT_KEY_PLACEHOLDER");
		this.txt = Encoding.UTF8.GetString(bytes);
	}

	private void OnGUI()
	{
		GUILayout.TextField(this.txt, new GUILayoutOption[0]);
	}
}
