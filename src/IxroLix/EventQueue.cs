/*
 * Buffers analytics events in memory, writes them to JSON files under the persistent data folder,
 * and uploads those files through a coroutine on the main behaviour. Init must run first, because
 * it supplies the app alias, version and secret that are copied into every event, and it starts an
 * upload of leftover files. Events reach the server only through disk: Flush, OnPause and
 * OnDestroy write the queue as one file, and only Init, Flush and OnResume start sending. A file
 * is deleted only after its upload succeeds, so unsent files survive restarts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using IxroLix.Events;
using UnityEngine;

namespace IxroLix
{
    class EventQueue
    {
        private const string URL = "http://api-stats.example/api/submit/";

        /// <summary>
        /// Once this many events are queued, AddEvent calls Flush automatically.
        /// </summary>
        private const int MaxQueueSize = 40;

        /// <summary>
        /// Upload attempts per file in one sending pass. A file that still fails after these stays
        /// on disk for a later pass.
        /// </summary>
        private const int MaxTryCount = 5;

        private string _appAlias;
        private string _appVersion;
        private string _appSecret;

        private string _userId;
        private string _sessionId;

        private readonly Queue<Event> _queue = new Queue<Event>();

        /// <summary>
        /// Stops two upload coroutines from walking the same files at once. It is true only while
        /// SendLocallyStoredEvents is running.
        /// </summary>
        private bool _sendingLocallyStoredEvents;

        public EventQueue()
        {
        }

        public void Init(string appAlias, string appVersion, string secret)
        {
            _appAlias = appAlias;
            _appVersion = appVersion;
            _appSecret = secret;
            SendOldEvents();
        }

        public void SetUserId(string userId)
        {
            _userId = userId;
        }

        public void SetSessionId(string sessionId)
        {
            _sessionId = sessionId;
        }

        /// <summary>
        /// User and session ids are copied at call time, so later SetUserId or SetSessionId calls
        /// do not change events already queued.
        /// </summary>
        public void AddEvent(string eventType, int playerExpLevel, IDictionary<string, object> parameters)
        {
            var evt = new Event
            {
                EventType = eventType,
                UserId = _userId,
                SessionId = _sessionId,
                AppVersion = _appVersion,
                PlayerExpLevel = playerExpLevel.ToString(),
                Application = _appAlias,
                AppSecret = _appSecret,
                Parameters = parameters,
            };

            _queue.Enqueue(evt);
            if (_queue.Count >= MaxQueueSize)
                Flush();
        }

        public void Flush()
        {
            // The queue goes to disk before sending, so the upload pass sends these events
            // together with any older files.
            StoreEvents(_queue.ToArray());
            _queue.Clear();
            SendOldEvents();
        }

        public void OnPause()
        {
            StoreEvents(_queue.ToArray());
            _queue.Clear();
        }

        public void OnResume()
        {
            // A null secret means Init has not run yet, so nothing is configured to send with.
            if (_appSecret == null)
                return;
            SendOldEvents();
        }

        private void SendOldEvents()
        {
            // Sending is skipped when there is no network or the host behaviour is inactive,
            // because the coroutine needs that behaviour. Stored files wait for the next trigger.
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return;
            if (!IxroLixMain.Instance.isActiveAndEnabled)
                return;
            IxroLixMain.Instance.StartCoroutine(SendLocallyStoredEvents());
        }

        public void OnDestroy()
        {
            StoreEvents(_queue.ToArray());
            _queue.Clear();
        }

        private WWW CreateWWW(string content)
        {
            // Stored file content is already a JSON array, so it is spliced in unquoted. For
            // example, content [..] at time 1000 gives {"clientTimestamp":1000,"entries":[..]}.
            var jsonString = String.Format("{{\"clientTimestamp\":{0},\"entries\":{1}}}", System.DateTime.UtcNow.ToUnixTimestamp(), content);
            var headers = new Dictionary<string, string> {
                {"Content-Type", "application/json"},
                {"Content-Length", jsonString.Length.ToString()}
            };
            var encoding = new UTF8Encoding();
            return new WWW(URL, encoding.GetBytes(jsonString), headers);
        }

        private IEnumerable<string> GetFiles()
        {
            string eventsDir = GetEventsDir();
            if (!Directory.Exists(eventsDir))
                return new string[] { };
            string[] filenames = Directory.GetFiles(eventsDir);
            // Only files named events_*.json are picked up, which matches the names StoreEvents
            // writes.
            var selected = filenames.Where(filename => Path.GetFileName(filename).StartsWith("events_") && Path.GetExtension(filename) == ".json");
            var result = selected.ToList();
            // Reverses the order returned by the directory listing.
            result.Reverse();
            return result;
        }

        private static string GetEventsDir()
        {
            return Application.persistentDataPath + "/events";
        }

        private IEnumerator SendLocallyStoredEvents()
        {
            var files = GetFiles();
            // The empty check comes before the busy flag, so an empty folder never sets the flag.
            if (!files.Any()) yield break;
            if (_sendingLocallyStoredEvents) yield break;
            _sendingLocallyStoredEvents = true;
            foreach (var filePath in files)
            {
                var content = LoadContent(filePath);
                // Empty or unreadable files are deleted instead of retried.
                if (string.IsNullOrEmpty(content))
                {
                    DeleteFile(filePath);
                    continue;
                }
                var tryCount = 0;
                // Against a server that keeps failing, this makes five POSTs with a five-second
                // wait after each, then moves on to the next file and keeps this one.
                while (tryCount < MaxTryCount)
                {
                    var www = CreateWWW(content);
                    yield return www;
                    if (www.error != null)
                    {
                        Debug.LogWarning("Error when sending events: " + www.error);
                        www.Dispose();
                        yield return new WaitForSeconds(5);
                    }
                    else
                    {
                        www.Dispose();
                        // Deleting only after a successful response means an interrupted upload
                        // leaves the file to be sent again.
                        DeleteFile(filePath);
                        break;
                    }
                    tryCount++;
                }
            }
            _sendingLocallyStoredEvents = false;
        }

        private string LoadContent(string filePath)
        {
            try
            {
                return File.ReadAllText(filePath);
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't load events from file \"" + filePath + "\": " + ex);
                return null;
            }
        }

        private void DeleteFile(string filePath)
        {
            try
            {
                // Delete errors are ignored, and a file that survives is sent again on a later
                // pass.
                File.Delete(filePath);
            }
            catch (Exception) { }
        }

        private void StoreEvents(IEnumerable<Event> events)
        {
            // Nothing is written for an empty queue, so a pause with no events leaves no file.
            if (!events.Any())
                return;
            string eventsDir = GetEventsDir();
            if (!Directory.Exists(eventsDir))
                Directory.CreateDirectory(eventsDir);
            // Names have one-second resolution; the random part keeps two stores in the same
            // second from overwriting the earlier file.
            var filename = "events_" + System.DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss") + "_" + Guid.NewGuid().ToString("N") + ".json";
            var filePath = Path.Combine(eventsDir, filename);
            try
            {
                var eventsDictionaries = new List<IDictionary<string, object>>();
                // Each event is converted here, so its signature is computed when it is stored.
                foreach (var evt in events) eventsDictionaries.Add(evt.ToDictionary());
                var content = LightJson.ObjectToJson(eventsDictionaries);
                File.WriteAllText(filePath, content);
            }
            catch (Exception ex)
            {
                Debug.LogError("Can't save events: " + ex);
            }
        }
    }
}
