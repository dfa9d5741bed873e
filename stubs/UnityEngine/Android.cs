// Stand-in for the engine's Android bridge (not a Java runtime): every Call, CallStatic and GetStatic
// is printed as class.member(arguments) and answers an object standing for that result; an object
// prints with the calls made on it, so what is handed on shows whole.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        string name;
        List<string> calls = new List<string>();

        public AndroidJavaObject(string className, params object[] args) { name = className + (args.Length > 0 ? Join(args) : ""); }

        public void Call(string method, params object[] args) { Record(method, args); }
        public T Call<T>(string method, params object[] args) { return Answer<T>(Record(method, args)); }
        public T CallStatic<T>(string method, params object[] args) { return Answer<T>(Record(method, args)); }

        public T GetStatic<T>(string field)
        {
            Debug.Log("[android] " + name + "." + field);
            return Answer<T>(name + "." + field);
        }

        string Record(string method, object[] args)
        {
            string call = method + Join(args);
            calls.Add(call);
            Debug.Log("[android] " + name + "." + call);
            return name + "." + call;
        }

        static T Answer<T>(string result)
        {
            if (typeof(T) == typeof(string)) return (T)(object)result;
            return (T)(object)new AndroidJavaObject(result);
        }

        static string Join(object[] args) { return "(" + string.Join(", ", args) + ")"; }

        public override string ToString() { return calls.Count == 0 ? name : name + " { " + string.Join("; ", calls) + " }"; }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
