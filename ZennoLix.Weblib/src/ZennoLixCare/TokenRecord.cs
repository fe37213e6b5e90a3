using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ZennoLix.Weblib.ZennoLixCare
{
    /// <summary>
    /// One token and how long it holds. A token that is a JWT carries its own expiry ("exp");
    /// any other token holds while it is used at least once every IdleLifetime, each accepted
    /// check counting as a use.
    /// </summary>
    internal class TokenRecord
    {
        internal static TimeSpan IdleLifetime = TimeSpan.FromMinutes(30);
        /// <summary>
        /// A token this close to its expiry is no longer handed out.
        /// </summary>
        internal static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(1);

        private readonly object _lock = new object();
        private DateTime? _expiresUtc;
        private DateTime _lastUsedUtc;

        public TokenRecord()
        {
            Token = string.Empty;
        }

        public string Token { get; private set; }

        public void updateToken(string token)
        {
            lock (_lock)
            {
                Token = token ?? string.Empty;
                _expiresUtc = _read_jwt_expiry(Token);
                _lastUsedUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// True when the token may still be used; an accepted idle-lifetime token has its
        /// lifetime renewed.
        /// </summary>
        public bool checkAndRefreshToken()
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(Token)) { return false; }
                var now = DateTime.UtcNow;
                if (_expiresUtc.HasValue)
                {
                    return now + ExpiryMargin < _expiresUtc.Value;
                }
                if (now - _lastUsedUtc >= IdleLifetime) { return false; }
                _lastUsedUtc = now;
                return true;
            }
        }

        private static DateTime? _read_jwt_expiry(string token)
        {
            var parts = token.Split('.');
            if (parts.Length != 3) { return null; }
            try
            {
                var payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload += new string('=', (4 - payload.Length % 4) % 4);
                var json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                var exp = json["exp"];
                if (exp == null || exp.Type != JTokenType.Integer) { return null; }
                return DateTimeOffset.FromUnixTimeSeconds((long)exp).UtcDateTime;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Times the service reports for a device's last heartbeat, as milliseconds since 1970 in
    /// text; empty when the reply had none.
    /// </summary>
    public class HeartbeatData
    {
        public HeartbeatData()
        {
            Servertime = string.Empty;
            UpdateTime = string.Empty;
        }

        /// <summary>
        /// The service's clock when it answered.
        /// </summary>
        public string Servertime { get; set; }
        /// <summary>
        /// When the device's last heartbeat arrived.
        /// </summary>
        public string UpdateTime { get; set; }
    }
}
