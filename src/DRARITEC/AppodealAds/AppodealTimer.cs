/*
 * Gates an action on wall-clock time: TimeToShow turns true once the timeout has passed since
 * construction or since the last Reset, which starts the wait over.
 */
using System;

namespace DRARITEC.AppodealAds
{
    public class AppodealTimer
    {
        private readonly TimeSpan _timeout;
        private DateTime _nextShowTime;

        public AppodealTimer(TimeSpan timeout) {
            _timeout = timeout;
            _nextShowTime = DateTime.Now + _timeout;
        }

        public bool TimeToShow() {
            return DateTime.Now >= _nextShowTime;
        }

        public void Reset() {
            _nextShowTime = DateTime.Now + _timeout;
        }
    }
}
