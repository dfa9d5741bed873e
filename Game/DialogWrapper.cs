/*
 * Wraps native Android alert dialogs and tracks when to offer a rating prompt. Alert, Confirm and
 * RatePopup all store into a single static handler and button list. HandleAlertButtonClickedEvent
 * maps the clicked label back to its index, so the dialog shown most recently owns the callback.
 * Rating counters are kept in encrypted player prefs, and two of them are cached in memory after
 * the first read.
 */
using System;
using Prime31;

public class DialogWrapper
{
	static Action<Int32> handler;
	static String[] buttons;

	static DialogWrapper()
	{
		// Subscribed once, in the static constructor, on first use of the class.
		EtceteraAndroidManager.alertButtonClickedEvent += HandleAlertButtonClickedEvent;

		EtceteraAndroidManager.askForReviewDontAskAgainEvent += delegate() {
					DialogWrapper.dontRate = true;
				};

		EtceteraAndroidManager.askForReviewWillOpenMarketEvent += delegate() {
					Spine.BackBone.rated = true;
				};

		EtceteraAndroid.setAlertDialogTheme(5);
	}

	public static void Alert(String title, String message, String button, Action<Int32> handler = null)
	{
		DialogWrapper.handler = handler;
		buttons = new String[1];
		buttons[0] = button;

		EtceteraAndroid.showAlert(title, message, button);
	}

	public static void Confirm(String title, String message, String buttonYes, String buttonNo, Action<Int32> handler = null)
	{
		DialogWrapper.handler = handler;
		buttons = new String[2];
		buttons[0] = buttonYes;
		buttons[1] = buttonNo;
		
		EtceteraAndroid.showAlert(title, message, buttonYes, buttonNo);
	}

	/// <summary>
	/// Read lazily from prefs on first access; every set writes through to both prefs and the
	/// cache.
	/// </summary>
	static Nullable<Int32> _rateCount = null;
	public static Int32 rateCount
	{
		get
		{
			if(_rateCount == null)
				_rateCount = EncryptedPlayerPrefs.GetInt("rate_count", 0);
			
			return _rateCount.Value;
		}
		
		set
		{
			EncryptedPlayerPrefs.SetInt("rate_count", value);
			_rateCount = value;
		}
	}

	static Nullable<Boolean> _dontRate = null;
	public static Boolean dontRate
	{
		get
		{
			if(_dontRate == null)
				_dontRate = EncryptedPlayerPrefs.GetInt("dont_rate", 0) == 1;
			
			return _dontRate.Value;
		}
		
		set
		{
			EncryptedPlayerPrefs.SetInt("dont_rate", value ? 1 : 0);
			_dontRate = value;
		}
	}


	/// <summary>
	/// The key changes with year and day of year, so the count starts from 0 each day. This value
	/// is not cached.
	/// </summary>
	public static Int32 rateCountToday
	{
		get
		{
			return EncryptedPlayerPrefs.GetInt("rate_count_"+DateTime.Now.Year+"_"+DateTime.Now.DayOfYear, 0);
		}
		
		set
		{
			EncryptedPlayerPrefs.SetInt("rate_count_"+DateTime.Now.Year+"_"+DateTime.Now.DayOfYear, value);
		}
	}

	/// <summary>
	/// Counts every call. Below 50 calls it returns false. From 50 to 499 it returns true only on
	/// the call where today's count reaches exactly 15. At 500 or more it resets the counter and
	/// returns true. It only installs the handler: id 0 rates the app and id 2 sets dontRate.
	/// </summary>
	public static Boolean RatePopup()
	{
		if(dontRate)
			return false;
		
		if(Spine.BackBone.rated)
			return false;
		
		rateCount++;
		
		if(rateCount < 50)
			return false;
		
		rateCountToday++;

		if(rateCount < 500)
		{
			if(rateCountToday != 15)
				return false;
		}else
		{
			rateCount = 0;
		}
		
		handler = delegate(int id) {
			if(id == 0)
			{
				Spine.BackBone.RateApp();
			}
			
			if(id == 2)
			{
				DialogWrapper.dontRate = true;
			}
		};
		
		return true;
	}
	

	static void HandleAlertButtonClickedEvent(String label)
	{
		// If labels repeat, the lowest matching index wins.
		for(int i = 0; i < buttons.Length; i++)
		{
			if(buttons[i] == label)
			{
				if(handler != null)
				{
					handler(i);
				}
				break;
			}
		}
	}
}
