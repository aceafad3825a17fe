// Stand-in for the OneSignal push SDK: init builder, tags kept in a static dictionary, "notification opened" raised by a test's call.
using System.Collections.Generic;

public class OneSignal
{
    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;

    static readonly Dictionary<string, string> s_Tags = new Dictionary<string, string>();
    static readonly List<OSNotificationOpenedResult> s_PendingOpened = new List<OSNotificationOpenedResult>();
    static NotificationOpened s_OpenedHandler;

    /// <summary>The app id given to StartInit; null before.</summary>
    public static string AppId { get; private set; }
    public static bool Initialized { get; private set; }
    /// <summary>The tags sent so far (a copy).</summary>
    public static Dictionary<string, string> Tags => new Dictionary<string, string>(s_Tags);

    public static UnityBuilder StartInit(string appID, string googleProjectNumber = null)
    {
        AppId = appID;
        return new UnityBuilder();
    }

    public static void SendTag(string tagName, string tagValue) => s_Tags[tagName] = tagValue;

    /// <summary>Test hook: the user opens a notification carrying this data. Delivered now when OneSignal is initialized, else at EndInit.</summary>
    public static void StandInOpenNotification(Dictionary<string, object> additionalData)
    {
        var result = new OSNotificationOpenedResult
        {
            notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } },
        };
        if (Initialized && s_OpenedHandler != null) s_OpenedHandler(result);
        else s_PendingOpened.Add(result);
    }

    /// <summary>Test hook: forgets tags, handler and init state.</summary>
    public static void StandInReset()
    {
        s_Tags.Clear();
        s_PendingOpened.Clear();
        s_OpenedHandler = null;
        Initialized = false;
        AppId = null;
        inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    }

    public class UnityBuilder
    {
        NotificationOpened opened;

        public UnityBuilder HandleNotificationOpened(NotificationOpened inNotificationOpenedDelegate)
        {
            opened = inNotificationOpenedDelegate;
            return this;
        }

        public void EndInit()
        {
            s_OpenedHandler = opened;
            Initialized = true;
            if (s_OpenedHandler == null) return;
            var pending = s_PendingOpened.ToArray();
            s_PendingOpened.Clear();
            foreach (var r in pending) s_OpenedHandler(r);
        }
    }
}

public class OSNotificationOpenedResult
{
    public OSNotification notification;
}

public class OSNotification
{
    public OSNotificationPayload payload;
}

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData;
}
