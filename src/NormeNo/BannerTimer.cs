/*
 * Counts down the time left before the next banner may be shown, subtracting the wall-clock time
 * that passes between checks. The remaining time and the moment of the last check are kept in
 * PlayerPrefs across sessions. Reading Timeout applies the elapsed time, and Reset restarts the
 * countdown from the configured interval.
 */
using System;
using UnityEngine;

namespace NormeNo
{
    class BannerTimer
    {
        private const string LastCheckTimeKey = "normeno.last_check_time";
        private const string TimeoutKey = "normeno.timeout";
        private static readonly DateTime _origin = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private readonly Config _config;

        private TimeSpan _timeout = TimeSpan.Zero;
        private DateTime _lastTimeoutCheck = _origin;

        public BannerTimer(Config config)
        {
            _config = config;
            LoadState();
        }

        public bool TimeToShowBanner() { return Timeout <= TimeSpan.Zero; }

        public void Reset() { Timeout = _config.ShowBannerInterval; }

        public void OnDeactivate() { SaveState(); }

        public void OnActivate()
        {
            // Reloads only when no check time is set yet, that is, it is still the epoch value
            // given by an empty store.
            if (_lastTimeoutCheck > _origin)
                return;
            LoadState();
        }

        private TimeSpan Timeout
        {
            get
            {
                UpdateTimeout();
                return _timeout;
            }
            set
            {
                _lastTimeoutCheck = DateTime.Now;
                _timeout = value;
            }
        }

        private void UpdateTimeout()
        {
            var now = DateTime.Now;
            // Time is subtracted only when the clock has moved forward. For example, 10 minutes
            // left with the last check 3 minutes ago leaves 7 minutes.
            if (now > _lastTimeoutCheck) _timeout -= now - _lastTimeoutCheck;
            _lastTimeoutCheck = now;
        }

        private void SaveState()
        {
            UpdateTimeout();
            PlayerPrefs.SetInt(TimeoutKey, (int)_timeout.TotalSeconds);
            PlayerPrefs.SetInt(LastCheckTimeKey, (int)(_lastTimeoutCheck - _origin).TotalSeconds);
            PlayerPrefs.Save();
        }

        private void LoadState()
        {
            _lastTimeoutCheck = _origin.AddSeconds(PlayerPrefs.GetInt(LastCheckTimeKey, 0));
            _timeout = TimeSpan.FromSeconds(PlayerPrefs.GetInt(TimeoutKey, 0));
            // A saved check time in the future means the clock moved back. For example, if it is
            // 100 seconds ahead and 600 seconds were saved, 500 remain and the check time is reset
            // to now.
            if (DateTime.Now < _lastTimeoutCheck)
            {
                _timeout -= _lastTimeoutCheck - DateTime.Now;
                _lastTimeoutCheck = DateTime.Now;
            }
        }
    }
}
