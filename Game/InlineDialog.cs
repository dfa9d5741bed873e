/*
 * An in-scene dialog that reports one integer result to a callback: a button's parameter, -1 when
 * its countdown ends, or -2 when hidden without a choice. Show activates it and records the
 * unscaled start time, Update runs the countdown when timer_duration is positive, and Hide
 * delivers the result and deactivates it. Only one Show may be pending at a time.
 */
using UnityEngine;
using System;
using TMPro;
using Spine;

public class InlineDialog : MonoBehaviour {

    public TextMeshPro textTitle;
    public TextMeshPro textTimer;
    public TextMeshPro textA, textB;

    Action<int> onResult = null;

    private float time_show;
    /// <summary>
    /// Uses unscaled real time, so the countdown keeps running while Time.timeScale is 0.
    /// </summary>
    private float time_active { get { return Time.realtimeSinceStartup - time_show; } }

    public int timer_duration;

    public bool visible { get { return gameObject.activeInHierarchy; } }

    public void Show(Action<int> onResult = null) {
        if (isActiveAndEnabled) {
            // Showing while already visible throws instead of replacing the pending callback.
            throw new InvalidOperationException("InlineDialog does not support recursion and is already visible");
        }
        gameObject.SetActive(true);
        this.onResult = onResult;
        time_show = Time.realtimeSinceStartup;
    }

    public void Show(string title, Action<int> onResult = null) {
        Show(onResult);
        this.textTitle.text = Translations.TryTranslation(title);
    }

    /// <summary>
    /// An empty or null option hides its text; textB is optional and skipped when unassigned.
    /// </summary>
    public void Show(string title, string OptionA, string OptionB = null, Action<int> onResult = null) {
        Show(title, onResult);
        textA.text = Translations.TryTranslation(OptionA);
        textA.gameObject.SetActive(!string.IsNullOrEmpty(OptionA));
        if (textB != null) {
            textB.text = Translations.TryTranslation(OptionB);
            textB.gameObject.SetActive(!string.IsNullOrEmpty(OptionB));
        }
    }

    public void Hide(int result = -2) {
        // Hiding an invisible dialog does nothing, so no second result is delivered.
        if (!visible) {
            return;
        }
        doResult(result);
        // time_show becomes NaN, but time_active is only read while the dialog is visible.
        time_show = float.NaN;
        gameObject.SetActive(false);
    }

    void Awake() {
        // Dialogs start hidden until Show is called.
        gameObject.SetActive(false);
    }

    void Update() {
        if (visible && timer_duration > 0) {
            // When the whole elapsed seconds reach the duration, the callback gets -1, and the
            // Hide that follows finds it already cleared, so -2 is not delivered. Otherwise the
            // remaining seconds are shown, e.g. duration 5 at 2.4 s shows 3.
            if (Mathf.FloorToInt(time_active) == timer_duration) {
                doResult(-1);
                Hide(-2);
            } else {
                textTimer.text = "" + (timer_duration - Mathf.FloorToInt(time_active));
            }
        }
    }

    [Button.ActionAttribute]
    public static void ButtonResponder(Button button, string parameter) {
        InlineDialog d = button.transform.GetComponentInParent<InlineDialog>();
        d.Hide(int.Parse(parameter));
    }

    /// <summary>
    /// The callback is cleared before it runs, so a callback that calls Hide again delivers nothing
    /// further.
    /// </summary>
    void doResult(int result) {
        if (onResult != null) {
            var a = onResult;
            onResult = null;
            a(result);
        }
    }
}
