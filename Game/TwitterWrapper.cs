/*
 * Shares a score through an Android ACTION_SEND intent aimed at the Twitter app package.
 * ShareScore saves the image as a PNG in persistent storage and attaches its file URI as
 * EXTRA_STREAM. It sends the message and link joined by a space as EXTRA_TEXT, then starts the
 * intent from Unity's current activity. TweetAction fills these arguments from three static
 * delegates, which must be assigned before the button is pressed.
 */
using UnityEngine;
using System;
using Spine;
using Prime31;
using System.IO;

public class TwitterWrapper
{
	public static GetMessageDelegate GetMessage;
	public static GetImageDelegate GetImage;
	public static GetLinkDelegate GetLink;
	
	public static void ShareScore(string text, string url, Texture2D image)
	{
		

		text = text + " " + url;
		
		// The file path is fixed, so each share overwrites the previous image.
		File.WriteAllBytes(Application.persistentDataPath + "/tweet_image.png", image.EncodeToPNG());

		AndroidJavaClass intentClass = new AndroidJavaClass ("android.content.Intent");
		AndroidJavaObject intentObject = new AndroidJavaObject ("android.content.Intent");
		intentObject.Call<AndroidJavaObject> ("setAction", intentClass.GetStatic<string> ("ACTION_SEND"));
		intentObject.Call<AndroidJavaObject> ("setPackage", "com.twitter.android");	

		AndroidJavaClass uriClass = new AndroidJavaClass ("android.net.Uri");
		AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject> ("parse", "file://" + Application.persistentDataPath + "/tweet_image.png");
		
		intentObject.Call<AndroidJavaObject> ("setType", "*/*");
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_TEXT"), text);
		intentObject.Call<AndroidJavaObject> ("putExtra", intentClass.GetStatic<string> ("EXTRA_STREAM"), uriObject);
		
		AndroidJavaClass unity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject> ("currentActivity");
		currentActivity.Call ("startActivity", intentObject);
	}

	
	public delegate Texture2D GetImageDelegate();
	public delegate string GetLinkDelegate();
	public delegate string GetMessageDelegate();
	
	[Spine.Button.Action]
	public static void TweetAction (Button button, string param)
	{
		ShareScore(GetMessage(), GetLink(), GetImage());


	}
}
