/*
 * Holds one analytics event and turns it into a dictionary ready for JSON, with a signature built
 * from its identity fields and the app secret. The timestamp is fixed when the object is
 * constructed, so it records when the event was created, not when it is sent.
 */
using System.Collections.Generic;
using System.Text;
using IxroLix;

namespace IxroLix
{
    class Event
    {
        public Event()
        {
            Timestamp = System.DateTime.UtcNow.ToUnixTimestamp();
        }

        public string EventType { get; set; }
        public string UserId { get; set; }
        public string SessionId { get; set; }
        public long Timestamp { get; private set; }
        public string AppVersion { get; set; }
        public string PlayerExpLevel { get; set; }
        public string Application { get; set; }
        /// <summary>
        /// Write-only: the secret feeds the signature but is never put into the dictionary.
        /// </summary>
        public string AppSecret { private get; set; }
        public IDictionary<string, object> Parameters { get; set; }

        public IDictionary<string, object> ToDictionary()
        {
            var dict = new Dictionary<string, object>
            {
                {"user", UserId},
                {"session", SessionId},
                {"timestamp", Timestamp},
                {"type", EventType},
                {"version", AppVersion},
                {"expLevel", PlayerExpLevel},
                {"application", Application},
                {"sig", CreateSignature()},
            };
            // When there are no parameters, the "data" key is left out entirely rather than
            // written as null.
            if (Parameters != null)
                dict.Add("data", Parameters);
            return dict;
        }

        private string CreateSignature()
        {
            // Null parts concatenate as empty strings, and the timestamp is appended as decimal
            // digits. The ASCII encoding below turns any non-ASCII character into '?'.
            var signatureString = Application + UserId + SessionId + EventType + Timestamp + AppSecret;
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            var bytes = System.Text.Encoding.ASCII.GetBytes(signatureString);
            var hash = md5.ComputeHash(bytes);
            StringBuilder sb = new StringBuilder();
            for (var i = 0; i < hash.Length; ++i)
            {
                // Each of the 16 hash bytes becomes two hex digits, giving a 32-character string
                // that is then lowercased.
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString().ToLower();
        }
    }
}
