/*
 * Result types for the service calls. MResult carries the success flag read from the response's
 * "success" field plus error details that are set only in code. The two derived classes add the
 * response's "data" payload, one untyped and one typed.
 */
using DaltaNia.Utilities;
using Org.BouncyCastle.Asn1.X509.Qualified;
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace DaltaNia.Services.Core.Common
{
    [DataContract]
    public class MResult
    {
        [IgnoreDataMember]
        public bool ReturnValue
        {
            get
            {
                // A call counts as successful only when the server reported success and no local
                // error code was set.
                return ErrorCode == 0 && Success;

            }
        }
        /// <summary>
        /// The error fields are excluded from serialization, so after deserialization they stay
        /// zero or null until code sets them.
        /// </summary>
        [IgnoreDataMember]
        public int ErrorCode { get; set; }

        [IgnoreDataMember]
        public string ErrorMessage { get; set; }

        [IgnoreDataMember]
        public Exception InnerException { get; set; }

        [DataMember(Name = "success")]
        internal bool Success { get; set; }

        internal void SetErrorResult(Exception ex)
        {
            this.Success = false;
            // 0x1008 matches the "Exception Error." entry in ErrorHandler.ErrorList.
            this.ErrorCode = 0x00001008;
            this.ErrorMessage = ex.Message;
            this.InnerException = ex;
        }
    }

    [DataContract]
    public sealed class AsyncProcessResult : MResult
    {
        [DataMember(Name = "data")]
        public object Data { get; set; }
    }

    [DataContract]
    public sealed class AsyncProcessResult<T> : MResult where T : new()
    {
        public AsyncProcessResult()
        {
            // An instance constructed in code starts with a non-null Data; the new() constraint on
            // T is what allows this.
            Data = new T();
        }
        [DataMember(Name = "data")]
        public T Data { get; set; }
    }
}
