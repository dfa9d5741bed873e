// Stand-in for the Etcetera native dialogs plugin (a device's dialogs, not the real plugin): the
// dialogs are printed, and the player's answers come back by message to EtceteraAndroidManager,
// which raises the matching event.
using System;
using UnityEngine;

namespace Prime31
{
    public static class EtceteraAndroid
    {
        public static void setAlertDialogTheme(int theme) { }

        /// <summary>
        /// Here this only logs. The Prime31 plugin shows a native Android alert and reports the
        /// pressed button through alertButtonClickedEvent.
        /// </summary>
        public static void showAlert(string title, string message, string positiveButton)
        {
            Debug.Log("[alert] " + title + ": " + message + " [" + positiveButton + "]");
        }

        public static void showAlert(string title, string message, string positiveButton, string negativeButton)
        {
            Debug.Log("[alert] " + title + ": " + message + " [" + positiveButton + "] [" + negativeButton + "]");
        }

        public static void askForReviewNow(string title, string message)
        {
            Debug.Log("[review] " + title + ": " + message + " [rate] [later] [never]");
        }
    }

    public class EtceteraAndroidManager : MonoBehaviour
    {
        public static EtceteraAndroidManager instance;
        public static event Action<string> alertButtonClickedEvent;
        public static event Action askForReviewWillOpenMarketEvent;
        public static event Action askForReviewDontAskAgainEvent;

        void Awake() { instance = this; }

        void alertButtonClicked(string button)
        {
            if (alertButtonClickedEvent != null) alertButtonClickedEvent(button);
        }

        void askForReviewWillOpenMarket(string empty)
        {
            if (askForReviewWillOpenMarketEvent != null) askForReviewWillOpenMarketEvent();
        }

        void askForReviewDontAskAgain(string empty)
        {
            if (askForReviewDontAskAgainEvent != null) askForReviewDontAskAgainEvent();
        }
    }
}
