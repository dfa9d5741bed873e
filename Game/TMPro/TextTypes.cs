using UnityEngine;
using Prime31;
using UnityEngine.UI;
using Spine;

namespace TMPro
{
	/// <summary>
	/// Start index and length locate the tag within the source text.
	/// </summary>
	public struct TagAttribute
	{
		public int startIndex;
		public int length;
		public int hashCode;
	}
	
	/// <summary>
	/// A page covers the characters from the first to the last index, with its vertical metrics.
	/// </summary>
	public struct TMP_PageInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public float ascender;
		public float baseLine;
		public float descender;
	}

    [System.Serializable]
    public struct TMP_FontWeights
    {
        public TMP_FontAsset regularTypeface;  // Regular Weight Font file or font reference.
        public TMP_FontAsset italicTypeface;   // Italic Weight Font file or font reference.
    }


    public enum Compute_DistanceTransform_EventTypes { Processing, Completed }
    

	/// <summary>
	/// Links a sprite to the character it replaces and to that character's first vertex.
	/// </summary>
	public struct TMP_SpriteInfo
	{
		public int spriteIndex;
		public int characterIndex;
		public int vertexIndex;
	}

	
	public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page }
	
	/// <summary>
	/// MaskOff is 0, so a default value means no masking.
	/// </summary>
	public enum MaskingTypes { MaskOff = 0, MaskHard, MaskSoft }
	
	public enum MaskingOffsetMode { Percentage, Pixel }
	
	public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect }
	
	/// <summary>
	/// None is 0, so a default value means no caret.
	/// </summary>
	public enum CaretPosition { None = 0, Left = 1, Right = 2 }
		
	public enum TagUnits { Pixels, FontUnits, Percentage }
	
	/// <summary>
	/// Each value is a separate bit, so types can be combined and tested with masks.
	/// </summary>
	public enum TagType { None = 0, NumericalValue = 1, StringValue = 2, ColorValue = 4 }
	
	/// <summary>
	/// Render sets all eight low bits, while DontRender clears them.
	/// </summary>
	public enum TextRenderFlags { DontRender = 0x0, Render = 0xFF }

	/// <summary>
	/// Element Type
	/// </summary>
	public enum TMP_TextElementType { Character, Sprite }

	/// <summary>
	/// Interface to expose members associated with the TMP_Text class.
	/// </summary>
	public interface ITextElement
    {
        Material sharedMaterial { get; }  // Returns the material used by this font. 
                                          
        /// <summary>
        /// Public function to force regeneration of the text object while at the same time providing the opportunity for data transfer prior to the update of text geometry.
        /// </summary> 
        void Rebuild(UnityEngine.UI.CanvasUpdate update);

        /// <summary>
        /// InstanceID of the Component
        /// </summary>
        int GetInstanceID();
	}
}
