/*
 * Positions and fills a shared tooltip panel, as a plain text bubble or as a skill card with name,
 * cooldown, level and icon. Set converts a screen position to UI coordinates, while SetPosition
 * takes local coordinates. Both then shift the panel by half its estimated size according to the
 * Anchor. SetTimer arms an optional countdown that Update uses to hide the panel.
 */
using UnityEngine;

/// <summary>
/// EvriVia UI tool tip.
/// </summary>
public class EvriViaUIToolTip : EvriViaUI
{
	public UILabel labelText;
	public UILabel labelName;
	public UILabel labelCooltime;
	public UILabel labelLevel;
	public UITexture textureIcon;
	
	public GameObject controller = null;
	public GameObject anchor = null;
	public UISprite spriteBG;

	public override Layer layer { get { return Layer.Common; } }
	
	public override void Show()
	{
		base.Show();
		// Show clears any timer, so SetTimer must be called after Show for the tooltip to close
		// itself.
		_duration = 0;
	}
	
	void Update()
	{
		// 0 or less means no auto-hide; SetTimer(2) hides the panel on the first frame after about
		// 2 seconds.
		if (_duration > 0)
		{
			_duration -= Time.deltaTime;
			if (_duration <= 0)
			{
				Hide();
			}
		}
	}

	private float _duration = 0;
	public void SetTimer(float time)
	{
		_duration = time;
	}
	
	public enum Anchor
	{
		Auto,
		Left,
		Center,
		Right,
		TopLeft,
		TopCenter,
		TopRight,
		BottomLeft,
		BottomCenter,
		BottomRight,
	}
	
	public void Set(string text, Vector3 position, Anchor anchor = Anchor.Auto, int fontSize = 28)
	{
		if (labelText != null)
		{
			labelText.text = text;
			labelText.fontSize = fontSize;
		}
		
		Vector3 offset = Vector3.zero;
		
		// Subtracts the screen centre and divides by width/1280: on 1920x1080, (1700, 300) becomes
		// (740, -240) / 1.5 = (493, -160).
		Vector3 screen = new Vector3(ResolutionManager.width, ResolutionManager.height) * 0.5f;
		float scale = ResolutionManager.width / 1280f;
		
		Vector3 size = new Vector3(labelText.width + 160, labelText.height + 50);
		
		transform.localPosition = (position - screen) / scale;
		switch (anchor)
		{
		case Anchor.Auto:
			// Auto pushes toward the centre: in the example x > 0 shifts left by half the width
			// and y < 0 shifts up by half the height.
			if (transform.localPosition.x > 0)
				offset.x = size.x * -0.5f;
			else
				offset.x = size.x * +0.5f;
			break;
		case Anchor.Left:
		case Anchor.TopLeft:
		case Anchor.BottomLeft:
			offset.x = size.x * +0.5f;
			break;
		case Anchor.Right:
		case Anchor.TopRight:
		case Anchor.BottomRight:
			offset.x = size.x * -0.5f;
			break;
		}
		
		// Left, Center and Right get no vertical offset; the Center variants got no horizontal one
		// above.
		switch (anchor)
		{
		case Anchor.Auto:
			if (transform.localPosition.y > 0)
				offset.y = size.y * -0.5f;
			else
				offset.y = size.y * +0.5f;
			break;
		case Anchor.BottomLeft:
		case Anchor.BottomCenter:
		case Anchor.BottomRight:
			offset.y = size.y * +0.5f;
			break;
		case Anchor.TopLeft:
		case Anchor.TopCenter:
		case Anchor.TopRight:
			offset.y = size.y * -0.5f;
			break;
		}
		
		transform.localPosition += offset;
	}
	
	public void SetPosition(string text, Vector3 position, Anchor anchor = Anchor.Auto, int fontSize = 0)
	{
		SetPosition(string.Empty, string.Empty, text, position, anchor, fontSize);
	}
	
	/// <summary>
	/// Returns the size used: 0 falls back to the label's current size so SetPosition's padding
	/// still scales; the name label is 2 points larger.
	/// </summary>
	private int _SetText(string name, string time, string text, int fontSize)
	{
		if (labelText != null)
		{
			labelText.text = text;
			
			if (fontSize > 0)
				labelText.fontSize = fontSize;
			else
				fontSize = labelText.fontSize;
		}
		
		if (labelName != null)
		{
			labelName.text = name;
			
			if (fontSize > 0)
				labelName.fontSize = fontSize + 2;
		}
		
		if (labelCooltime != null)
		{
			labelCooltime.text = time;
			
			if (fontSize > 0)
				labelCooltime.fontSize = fontSize;
		}

		_SetBGSize();

		return fontSize;
	}

	private void _SetBGSize()
	{
		if (spriteBG == null) { return; }
		
		Vector3 spriteSize = spriteBG.localSize;
		// Only the height follows the text, as 90 plus the label height.
		spriteBG.height = 90 + labelText.height;
	}

	public void ShowSkillToolTip(string name, float coolTime, string context, Texture icon, GameObject controller = null, string level = null, Vector3 offset = default(Vector3))
	{
		if (labelText != null)
		{
			if (context != null)
				labelText.text = context;
			else
				labelText.text = string.Empty;
		}

		_SetBGSize();

		if (labelName != null)
		{
			if (name != null)
				labelName.text = name;
			else
				labelName.text = string.Empty;
		}
		
		if (labelCooltime != null)
		{
			// Reads cooldown label, whole seconds, unit, e.g. 12.4 shows 12; zero, negative or
			// above 999 shows nothing.
			string timer = string.Format("{2} {1:0}{0}", LocalizationManager.GT_Etc("second"), coolTime, LocalizationManager.GT_Etc("skill_cooldown"));
			if (coolTime <= 0 || coolTime > 999)
				timer = string.Empty;
			labelCooltime.text = timer;
		}
		
		if (textureIcon != null)
		{
			textureIcon.mainTexture = icon;
		}
		
		this.controller = controller;
		
		if (labelLevel != null)
		{
			if (level != null)
				labelLevel.text = level;
			else
				labelLevel.text = string.Empty;
		}
		
		// The anchor child is moved only when the offset differs from its current position.
		if (anchor != null && anchor.transform.localPosition != offset)
			anchor.transform.localPosition = offset;
	}

	public void SetPosition(string name, string time, string text, Vector3 position, Anchor anchor = Anchor.Auto, int fontSize = 0)
	{
		fontSize = _SetText(name, time, text, fontSize);

		Vector3 offset = Vector3.zero;
		
		// Padding scales with font size: size 28 adds 140 to the width and 28 to the height.
		Vector3 size = new Vector3(labelText.width + 5 * fontSize, labelText.height + 1 * fontSize);
		
		transform.localPosition = position;
		switch (anchor)
		{
		case Anchor.Auto:
			if (transform.localPosition.x > 0)
				offset.x = size.x * -0.5f;
			else
				offset.x = size.x * +0.5f;
			break;
		case Anchor.Left:
		case Anchor.TopLeft:
		case Anchor.BottomLeft:
			offset.x = size.x * +0.5f;
			break;
		case Anchor.Right:
		case Anchor.TopRight:
		case Anchor.BottomRight:
			offset.x = size.x * -0.5f;
			break;
		}
		
		switch (anchor)
		{
		case Anchor.Auto:
			if (transform.localPosition.y > 0)
				offset.y = size.y * -0.5f;
			else
				offset.y = size.y * +0.5f;
			break;
		case Anchor.BottomLeft:
		case Anchor.BottomCenter:
		case Anchor.BottomRight:
			offset.y = size.y * +0.5f;
			break;
		case Anchor.TopLeft:
		case Anchor.TopCenter:
		case Anchor.TopRight:
			offset.y = size.y * -0.5f;
			break;
		}
		
		transform.localPosition += offset;
	}
}
