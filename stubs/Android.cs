// Stand-in for the Android device: Unity's Java bridge (AndroidJavaClass/AndroidJavaObject) and
// Unity's mobile notifications (Unity.Notifications.Android). Each call the game makes prints a
// line instead of reaching a phone. Not Unity's code; written from the game's calls.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;
        /// <summary>
        /// The arguments are dropped and no Java object exists, whereas Unity passes them to the
        /// Java constructor.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) => this.className = className;

        public T GetStatic<T>(string fieldName)
        {
            // Only an object-typed static field gives something, a placeholder named after the
            // class and field, whereas Unity reads the real Java field.
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(className + "." + fieldName);
            return default;
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            if (methodName == "moveTaskToBack" && typeof(T) == typeof(bool)) return (T)(object)true;
            return default;
        }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "moveTaskToBack") Console.WriteLine("[android] moveTaskToBack: the app goes to the background");
            else Console.WriteLine("[android] " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}

namespace Unity.Notifications.Android
{
    public enum Importance { None = 0, Low = 2, Default = 3, High = 4 }

    public class AndroidNotificationChannel
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public Importance Importance { get; set; }
        public string Description { get; set; }
    }

    public struct AndroidNotification
    {
        public string Title { get; set; }
        public string Text { get; set; }
        public string LargeIcon { get; set; }
        public DateTime FireTime { get; set; }
    }

    public static class AndroidNotificationCenter
    {
        static int nextId;

        public static void RegisterNotificationChannel(AndroidNotificationChannel channel)
            => Console.WriteLine("[notification] channel registered: " + channel.Id + " (" + channel.Name + ")");

        public static int SendNotification(AndroidNotification notification, string channelId)
        {
            int id = ++nextId;
            Console.WriteLine("[notification] " + channelId + " #" + id + ": \"" + notification.Title + "\" - \"" + notification.Text
                + "\" at " + notification.FireTime.ToString("yyyy-MM-dd HH:mm:ss"));
            return id;
        }
    }
}
