/*
 * Holds a session's access token, its session id and the refresh token, read and written as JSON
 * under the camel-case names given.
 */
using System.Runtime.Serialization;

namespace DaltaNia.Models
{
    [DataContract]
    public class AccessTokenEntity
    {
        [DataMember(Name = "token")]
        public string Token { get; set; }

        [DataMember(Name = "sessionId")]
        public string SessionId { get; set; }

        [DataMember(Name = "refreshToken")]
        public string RefreshToken { get; set; }
    }
}
