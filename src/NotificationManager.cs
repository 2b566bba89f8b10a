/*
 * Schedules Android local notifications through static calls on a Java class. Init returns an
 * observable that, on subscription, cancels the earlier notifications and reschedules all four
 * with localized texts, each moved into a daytime window, then completes without emitting. The
 * Awake check keeps one instance across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;
using UniRx;

public class NotificationManager : InitableBehaviour
{
    private class LocalNotificationData
    {
        public string title;
        public string message;
        /// <summary>
        /// Delay from now in seconds; 86400 is one day, so the list fires after 1, 3, 7 and 21
        /// days.
        /// </summary>
        public long seconds;
    }
    
    private List<LocalNotificationData> _localNotifications = new List<LocalNotificationData>()
    {
        new LocalNotificationData() {
            title = "UI.Notifications.Title",
            message = "UI.Notifications.FirstDay",
            seconds = 86400
        },
        new LocalNotificationData() {
            title = "UI.Notifications.Title",
            message = "UI.Notifications.ThirdDay",
            seconds = 259200
        },
        new LocalNotificationData() {
            title = "UI.Notifications.Title",
            message = "UI.Notifications.SeventhDay",
            seconds = 604800
        },
        new LocalNotificationData() {
            title = "UI.Notifications.Title",
            message = "UI.Notifications.TwentyFirstDay",
            seconds = 1814400
        }
    };

    private const string fullClassName = "zenrivia.mult.i.androidnotifications.UnityNotificationManager";

    private static NotificationManager instance = null;
    
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else 
        {
            Destroy(this);
        }
    }

    public override IObservable<Unit> Init()
    {
        return Observable.Empty<Unit>()
            .DoOnSubscribe(() => RefreshNotificitaions());
    }

    private void RefreshNotificitaions()
    {
        CancelAllLocalNotifications();

        RefreshSendNotification();
    }

    private void RefreshSendNotification()
    {
        foreach (var currentNotification in _localNotifications)
        {
            var resultTime = System.DateTime.Now.AddSeconds(currentNotification.seconds);
            // Hours 21 to 23 move to 10 next day and hours 0 to 8 to 10 the same day, keeping
            // minutes: 22:30 plus 12 hours is 10:30, 07:15 plus 3 is 10:15; 9 to 20 stay.
            if (resultTime.Hour > 20)
            {
                resultTime = resultTime.AddHours(24 - resultTime.Hour + 10);
            }
            else if (resultTime.Hour < 9)
            {
                resultTime = resultTime.AddHours(10 - resultTime.Hour);
            }

            // The shifted time becomes a whole-second delay from now, the value actually sent.
            int resultSeconds = System.Convert.ToInt32((resultTime - System.DateTime.Now).TotalSeconds);
            string resultTitle = LanguageManager.Instance.GetTextValue(currentNotification.title);
            string resultMessage = LanguageManager.Instance.GetTextValue(currentNotification.message); 
            // Each notification is sent with its index as id, the ids CancelAllLocalNotifications cancels.
            SendNotification(_localNotifications.IndexOf(currentNotification), resultSeconds, resultTitle, resultMessage, new Color32(255, 68, 68, 255), true, false);
        }
    }

    private void CancelAllLocalNotifications()
    {
        foreach (var currentNotification in _localNotifications)
        {
            // Each list id is cancelled one by one before the Java side is asked to cancel all
            // local notifications.
            CancelNotification(_localNotifications.IndexOf(currentNotification));
        }
        
        AndroidJavaClass obj = new AndroidJavaClass(fullClassName);
        if (null != obj)
            obj.CallStatic("CancelAllLocalNotifications");
        obj.Dispose();
    }

    private void SendNotification(int id, long delay, string title, string message, Color32 bgColor, bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "", string smallIcon = "")
    {
        AndroidJavaClass obj = new AndroidJavaClass(fullClassName);
        // The delay is multiplied by 1000 and the colour packed as r*65536 + g*256 + b; (255, 68,
        // 68) gives 16729156.
        if (null != obj)
            obj.CallStatic("SetNotification", id, delay * 1000, title, message, message, sound ? 1 : 0, vibrate ? 1 : 0, lights ? 1 : 0, "app_icon", "notify_icon_small", bgColor.r * 65536 + bgColor.g * 256 + bgColor.b);
        obj.Dispose();
    }

    private void CancelNotification(int id)
    {
        AndroidJavaClass obj = new AndroidJavaClass(fullClassName);
        if (null != obj)
            obj.CallStatic("CancelNotification", id);
        obj.Dispose();
    }
}
