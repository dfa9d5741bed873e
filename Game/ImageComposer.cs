/*
 * Builds a share image by copying a template texture and alpha-blending sprite digits for the last
 * and highest score onto it. GetImage formats each score as a string and centres it horizontally.
 * It then calls AddDigit once per character.
 */
using UnityEngine;
using Spine;
using System;

public class ImageComposer : BaseClass
{
	
	public Texture2D original;
	public Sprite[] digits;
	
	public static ImageComposer instance;

	void Start () {
		instance = this;
	}

	public Texture2D GetImage()
	{
		var texture = new Texture2D(original.width, original.height, TextureFormat.RGBA32, false);
		texture.SetPixels(original.GetPixels());

		int value = VarManager.lookup["score"].lastValue;
		String digitsString = value+"";

		// Each digit is 25 px wide and the string is centred on x=228. For example, score 42
		// places '4' at 203 and '2' at 228.
		for(int i = 0; i < digitsString.Length; i++)
			AddDigit(texture, digits[Convert.ToInt32(digitsString[i] + "")].texture, new Vector2(228f-digitsString.Length*25f/2f + 25f*i, 50f));

		value = VarManager.lookup["score"].highestValue;
		digitsString = value+"";

		for(int i = 0; i < digitsString.Length; i++)
			AddDigit(texture, digits[Convert.ToInt32(digitsString[i] + "")].texture, new Vector2(565f-digitsString.Length*25f/2f + 25f*i, 50f));

		texture.Apply();

		return texture;
	}

	public void AddDigit(Texture2D tex, Texture2D digit, Vector2 pos)
	{
		// Each template pixel is blended toward the digit pixel by the digit's alpha, so
		// transparent digit areas keep the template.
		var original = tex.GetPixels((int)pos.x, (int)pos.y, digit.width, digit.height);
		var combined = new  Color[original.Length];
		var dig = digit.GetPixels();
					
		for(int i = 0; i < original.Length; i++)
			combined[i] = Color.Lerp(original[i], dig[i], dig[i].a);

		tex.SetPixels((int)pos.x, (int)pos.y, digit.width, digit.height, combined);
		tex.Apply(false);
	}

}
