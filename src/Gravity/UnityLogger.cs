/*
 * Writes to the Unity console, prefixing each message with the declaring type's name in brackets;
 * Debug and Info both use Debug.Log.
 */
using System;

namespace Gravity
{
    public class UnityLogger : ILogger
    {
        private readonly string prefix;

        public UnityLogger(Type declaringType)
        {
            prefix = "[" + declaringType.Name + "] ";
        }

        public void Debug(string format, params object[] args)
        {
            UnityEngine.Debug.Log(prefix + Format(format, args));
        }

        public void Info(string format, params object[] args)
        {
            UnityEngine.Debug.Log(prefix + Format(format, args));
        }

        public void Warn(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning(prefix + Format(format, args));
        }

        public void Error(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(prefix + Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            // Without arguments the format is used as it is, so braces in a plain message cannot
            // make string.Format throw; Format("{0} hp", [5]) gives "5 hp".
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }
    }
}
