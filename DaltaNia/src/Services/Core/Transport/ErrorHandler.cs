/*
 * Maps numeric error codes to messages and builds error results from them. ErrorList holds
 * hexadecimal codes alongside decimal codes whose messages carry a bracketed feature tag, such as
 * Initialize, Payment or Login. MakeErrorResult turns a code into an AsyncProcessResult whose
 * message comes from that table. TryParseError inspects a response body given as XML text.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using DaltaNia.Services.Core.Common;

namespace DaltaNia.Services.Core.Transport
{
    internal static class ErrorHandler
    {
        #region Constants

        #region Http
        /// <summary>
        /// Keys must be unique, because a duplicate key in this initializer would throw when the
        /// type initializes. Order does not affect lookup; for example, 611 and 612 appear before
        /// 605.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorList = new Dictionary<int, string>
        {
            {0x00000000, ""},
            {0X00FFFFFF, "Unknown Error Type"} ,
            {0X00000001, "Http Request Error."},
            {0X00000002, "Network Invalid."},
            {0X00001008, "Exception Error."},
            {0X00001009, "DNS or Response Parse Error."},
            {0X0000100A, "Network Connection Failed or Incorrect Response Content Type."},
            {0x00008000, "Tampered Data."} ,
            {0x00008001, "Invalid Sign: Incorrect DateTime or Tampered Data."} ,
            {9979, "[Anti-Addiction] cancel certification."} ,
            {9989, "[Sharing] cancel sharing."} ,
            {9999, "[Payment] cancel payment."} ,
            {0X00002000, "[GoogleAd] parameter error."} ,
            {0X00002001, "[GoogleAd] ad not filled."} ,
            {0X00002002, "[GoogleAd] url load failed."} ,
            {100, "[Initialize] init error."} ,
            {101, "[Initialize] parameter error."} ,
            {120, "[Initialize] app key not found."} ,
            {350, "[Payment] invalid store."} ,
            {351, "[Payment] bad arguments for store."} ,
            {352, "[Payment] store information not found."} ,
            {354, "[Payment] payment service not active."} ,
            {360, "[Payment] payment callback error."} ,
            {361, "[Payment] invalid app."} ,
            {362, "[Payment] invalid app public key."} ,
            {363, "[Payment] invalid payment callback id."} ,
            {370, "[Payment] create product failed."} ,
            {371, "[Payment] product purchase error."} ,
            {372, "[Payment] product information not found."} ,
            {373, "[Payment] invalid session."} ,
            {374, "[Payment] product information mismatch."} ,
            {600, "[Login] log in error."} ,
            {601, "[Login] register account format error."} ,
            {602, "[Login] register password format error."} ,
            {603, "[Login] register account existed."} ,
            {604, "[Login] register too frequently."} ,
            {611, "[Login] register account cannot be mobile phone format."} ,
            {612, "[Login] register account reaches max limit on this device."} ,
            {605, "[Login] validation code mobile phone format error."} ,
            {606, "[Login] validation code too frequently."} ,
            {607, "[Login] validation code not sent."} ,
            {608, "[Login] validation code cannot expires."} ,
            {609, "[Login] validation code error."} ,
            {610, "[Login] invalid account or password."} ,
            {670, "[Login] mobile phone register format error."} ,
            {620, "[Login] binding error."} ,
            {621, "[Login] binding mobile phone error."} ,
            {622, "[Login] mobile phone cannot be null."} ,
            {623, "[Login] mobile phone format error."} ,
            {624, "[Login] validation code cannot be null."} ,
            {625, "[Login] validation code error."} ,
            {626, "[Login] validation code expires."} ,
            {627, "[Login] get validation code first."} ,
            {631, "[Login] binding email error."} ,
            {632, "[Login] email cannot be null."} ,
            {633, "[Login] email format error."} ,
            {900, "[Sharing] disable sharing."} ,
            {901, "[Sharing] sharing fail."} ,
            {980, "[Google-Ad] disable google universal advertising."} ,
            {990, "[Anti-Addiction] disable anti-addiction detecting."} ,
            {991, "[Anti-Addiction] not certificated."}
        };
        #endregion
        #endregion

        /// <summary>
        /// A known positive code gives a result with ErrorCode and ErrorMessage set. Success stays
        /// false, so ReturnValue is false whatever the code.
        /// </summary>
        public static AsyncProcessResult MakeErrorResult(int errorCode)
        {
           
            string message;
            ErrorList.TryGetValue(errorCode, out message);

            var result = new AsyncProcessResult();
            // Zero, negative or unlisted codes leave ErrorCode at 0 and ErrorMessage null. For
            // example, MakeErrorResult(12345) returns a bare result whose ReturnValue is still
            // false, because Success was never set.
            if (errorCode > 0 && message != null)
            {
                result.ErrorCode = errorCode;
                result.ErrorMessage = message;
            }

            return result;
        }

        public static bool TryParseError(ref AsyncProcessResult result, object target)
        {
            // A target that is not a string, or is null or empty, returns false without any
            // parsing.
            var xml = target as string;

            if (string.IsNullOrEmpty(xml))
            {
                return false;
            }

            var document = new XmlDocument();
            // With no resolver, LoadXml fetches no external DTDs or entities referenced by the
            // text.
            document.XmlResolver = null;

            // Malformed text makes LoadXml throw an XmlException, which is not caught here.
            document.LoadXml(xml);

            var errorElement = document.DocumentElement;

            if (errorElement.Name != "Error")
            {
                return false;
            }

            return false;
        }
    }
}
