// Stand-in for NGUI's sprite widgets: UISprite (a named sprite of a UIAtlas), UI2DSprite (a Unity Sprite), UITexture
// (a texture); and UIAtlas / UISpriteData. Nothing is drawn: the sprite, texture and fill settings are kept.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UISpriteData
{
	public string name = "Sprite";
	public int width, height;
}

public class UIAtlas : MonoBehaviour
{
	[SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();

	public List<UISpriteData> spriteList { get { return mSprites; } set { mSprites = value ?? new List<UISpriteData>(); } }

	/// <summary>The sprite of that name, or null when the atlas holds none.</summary>
	public UISpriteData GetSprite(string name)
	{
		if (string.IsNullOrEmpty(name)) return null;
		foreach (var s in mSprites) if (s != null && s.name == name) return s;
		return null;
	}
}

public class UISprite : UIBasicSprite
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName;

	/// <summary>
	/// These setters only store the value; NGUI's own setters also mark the widget as changed so it
	/// is rebuilt and redrawn.
	/// </summary>
	public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
	public UISpriteData GetAtlasSprite() { return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null; }

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		var sp = GetAtlasSprite();
		if (sp != null && (mType == Type.Simple || mType == Type.Filled))
			SetDimensions(sp.width, sp.height);
	}
}

public class UI2DSprite : UIBasicSprite
{
	[SerializeField] Sprite mSprite;

	public Sprite sprite2D { get { return mSprite; } set { mSprite = value; } }
	public override Texture mainTexture { get { return mSprite != null ? mSprite.texture : null; } set { } }

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		if (mSprite != null && mType == Type.Simple)
			SetDimensions(Mathf.RoundToInt(mSprite.rect.width), Mathf.RoundToInt(mSprite.rect.height));
	}
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Material mMat;

	/// <summary>
	/// The texture and material setters only store the value here, while NGUI's also refresh the
	/// widget.
	/// </summary>
	public override Texture mainTexture { get { return mTexture != null ? mTexture : (mMat != null ? mMat.mainTexture : null); } set { mTexture = value; } }
	public override Material material { get { return mMat; } set { mMat = value; } }

	public override void MakePixelPerfect()
	{
		base.MakePixelPerfect();
		var tex = mainTexture;
		if (tex != null && mType == Type.Simple) SetDimensions(tex.width, tex.height);
	}
}
