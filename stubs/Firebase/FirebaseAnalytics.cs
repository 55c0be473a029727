// Stand-in for Firebase Analytics (Firebase.Analytics): events and user properties are printed, not sent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Analytics;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string name;
        internal readonly object value;

        public Parameter(string parameterName, string parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }

        public Parameter(string parameterName, long parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }

        public Parameter(string parameterName, double parameterValue)
        {
            name = parameterName;
            value = parameterValue;
        }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
            LogEvent(name, new Parameter[0]);
        }

        public static void LogEvent(string name, params Parameter[] parameters)
        {
            Console.WriteLine("Firebase event: " + EventText.Format(name, parameters.Select(p => new KeyValuePair<string, object>(p.name, p.value))));
        }

        public static void SetUserProperty(string name, string property)
        {
            Console.WriteLine("Firebase user property: " + name + "=" + property);
        }
    }
}
