using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Spine {
/// <summary>
/// On a click, runs each of its actions in order: the public static [Action] methods of the game,
/// found by name, each given this button and the action's parameter.
/// </summary>
public class Button : BaseClass {
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : Attribute { }

    [Serializable]
    public class ButtonAction {
        public string name;
        public string parameter;
    }

    public ButtonAction[] actions;
    public bool isOver;

    static Dictionary<string, MethodInfo> lookup;

    void OnMouseEnter() {
        isOver = true;
    }

    void OnMouseExit() {
        isOver = false;
    }

    void OnMouseUpAsButton() {
        if (lookup == null) {
            lookup = new Dictionary<string, MethodInfo>();
            foreach (var type in typeof(Button).Assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (method.IsDefined(typeof(ActionAttribute), false))
                        lookup[method.Name] = method;
        }
        for (int i = 0; i < actions.Length; i++) {
            lookup[actions[i].name].Invoke(null, new object[] { this, actions[i].parameter });
        }
    }

    /// <summary>
    /// "Method" or "Method,argument": sent upwards from the button.
    /// </summary>
    [ActionAttribute]
    public static void Message(Button button, string parameter) {
        int comma = parameter.IndexOf(',');
        if (comma < 0) {
            button.SendMessageUpwards(parameter);
        } else {
            button.SendMessageUpwards(parameter.Substring(0, comma), parameter.Substring(comma + 1));
        }
    }
}
}
