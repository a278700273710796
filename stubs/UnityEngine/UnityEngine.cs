// Stand-in for the Unity engine: only the parts this project calls.
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public interface ILogger { void Log(object message); }

    public class ConsoleLogger : ILogger
    {
        public void Log(object message) { Console.WriteLine(message); }
    }

    public static class Debug
    {
        public static ILogger unityLogger = new ConsoleLogger();
        public static void Log(object message) { unityLogger.Log(message); }
    }

    public static class JsonUtility
    {
        public static string ToJson(object obj) { return JsonConvert.SerializeObject(obj); }
        public static T FromJson<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Machine name here; Unity instead returns a per-device identifier, not the host name.
        /// </summary>
        public static string deviceUniqueIdentifier = Environment.MachineName;
    }
}
