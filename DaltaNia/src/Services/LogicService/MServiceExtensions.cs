/*
 * Extension helpers that attach a timestamp, a signature or a bearer token to an MTransport before
 * it is sent. Each returns true unconditionally. They write with Dictionary.Add, so calling one
 * twice on the same transport throws ArgumentException for the duplicate key.
 */
using System;
using System.Globalization;
using DaltaNia.Services.Core.Transport;

namespace DaltaNia.Services.LogicService
{
    internal static class MServiceExtensions
    {

        public static bool TryAddDefaultParameters(this MTransport transport)
        {
            // The timestamp is in milliseconds since the Unix epoch and is formatted with the
            // invariant culture.
            var curUnixtime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            transport.Parameters.Add("timestamp", curUnixtime.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        public static bool TryAddSignParameter(this MTransport transport)
        {
            // The signature is computed when this is called and goes into the query string through
            // BuildUrl.
            transport.Parameters.Add("signature", transport.Sign());
            return true;
        }

        public static bool TryAddAuthorization(this MTransport transport)
        {
            transport.AdditionalHeaders.Add("Authorization", transport.AddAuthorization());
            return true;
        }
    }
}
