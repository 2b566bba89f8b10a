using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace IxroLix
{
    /// <summary>
    /// The statistics client: a persistent object that holds the event queue, runs its uploads and
    /// stores the queued events when the app is paused or closed.
    /// </summary>
    public class IxroLixMain : MonoBehaviour
    {
        /// <summary>
        /// The game has no player levels; every event is sent with level 1.
        /// </summary>
        private const int PlayerExpLevel = 1;

        private static IxroLixMain _instance;

        private readonly EventQueue _queue = new EventQueue();

        public static IxroLixMain Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GameObject("IxroLixMain").AddComponent<IxroLixMain>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance;
            }
        }

        public static void Init(string appAlias, string appSecret, float appVersion)
        {
            Instance._queue.Init(appAlias, appVersion.ToString(CultureInfo.InvariantCulture), appSecret);
        }

        public static void SetUserId(string userId)
        {
            Instance._queue.SetUserId(userId);
        }

        public static void SetSessionId(string sessionId)
        {
            Instance._queue.SetSessionId(sessionId);
        }

        public static void AddEvent(string eventType, Dictionary<string, object> parameters)
        {
            Instance._queue.AddEvent(eventType, PlayerExpLevel, parameters);
        }

        public static void Flush()
        {
            Instance._queue.Flush();
        }

        private void OnApplicationPause(bool paused)
        {
            if (paused)
                _queue.OnPause();
            else
                _queue.OnResume();
        }

        private void OnDestroy()
        {
            _queue.OnDestroy();
        }
    }
}
