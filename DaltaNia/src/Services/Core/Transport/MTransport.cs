/*
 * Base for HTTP requests. A caller sets Path, Method, parameters, headers and body on a fresh
 * instance, attaches a signature or bearer token through the extension helpers, then calls
 * RequestAsync. RequestAsync runs the subclass's OnRequestAsync and deserializes the returned
 * JSON. BuildUrl joins Host, Path and the non-blank query parameters. Sign produces an ECDSA
 * signature of the device id under the application secret key. Instances hold per-request state,
 * so each service method creates a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto;
using System.Net.Http;
using DaltaNia.Services.Common;
using DaltaNia.Services.Core.Common;
using DaltaNia.Utilities;

namespace DaltaNia.Services.Core.Transport
{
    internal abstract class MTransport
    {
        #region Construct Method

        protected MTransport()
        {
        }
        #endregion
        #region Internal Property
        /// <summary>
        /// Read from the DALTANIA_HOST environment variable when the instance is constructed, with
        /// a built-in default as fallback. Path is appended without a separator, so it must start
        /// with "/".
        /// </summary>
        public string Host { get; private set; } = Environment.GetEnvironmentVariable("DALTANIA_HOST") ?? "https://ads-api.example/ad";

        /// <summary>
        /// StartTime and EndTime bracket both the HTTP exchange and the JSON deserialization. If
        /// OnRequestAsync or parsing throws, EndTime is not updated.
        /// </summary>
        internal async Task<AsyncProcessResult> RequestAsync()
        {
            StartTime = DateTimeOffset.UtcNow;
            var jsonResult = await OnRequestAsync().ConfigureAwait(false);
            var result = JsonHelper.ToObject<AsyncProcessResult>(jsonResult);
            EndTime = DateTimeOffset.UtcNow;
            return result;
        }

        /// <summary>
        /// Generic form, used when the caller names the full result type, such as
        /// AsyncProcessResult&lt;List&lt;AdvertUnitEntity&gt;&gt;.
        /// </summary>
        internal async Task<T> RequestAsync<T>()
        {
            StartTime = DateTimeOffset.UtcNow;
            var jsonResult = await OnRequestAsync().ConfigureAwait(false);
            var result = JsonHelper.ToObject<T>(jsonResult);
            EndTime = DateTimeOffset.UtcNow;
            return result;
        }
        /// <summary>
        /// Subclasses supply the actual HTTP exchange and return the response body as text.
        /// </summary>
        protected virtual Task<string> OnRequestAsync()
        {
            return null;
        }

        /// <summary>
        /// Matching ignores case through ToUpper, so "post" maps to POST.
        /// </summary>
        protected HttpMethod GetHttpMethod(string method)
        {
            switch (method.ToUpper())
            {
                case "GET":
                    return HttpMethod.Get;
                case "POST":
                    return HttpMethod.Post;
                case "PUT":
                    return HttpMethod.Put;
                case "DELETE":
                    return HttpMethod.Delete;
                default:
                    return HttpMethod.Get; // 默认返回GET方法
            }
        }

        public DateTimeOffset StartTime { get; private set; }

        public DateTimeOffset EndTime { get; private set; }

        /// <summary>
        /// Path and Method have protected getters, so outside code can set them but not read them
        /// back.
        /// </summary>
        public string Path { protected get; set; }

        public string Method { protected get; set; } = "GET";

        public string JsonContent { get; set; }

        /// <summary>
        /// NormalTransport sends these as request headers. This property is settable, unlike
        /// Parameters and ContentParameters.
        /// </summary>
        public Dictionary<string, string> AdditionalHeaders { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> ContentParameters { get; } = new Dictionary<string, string>();

        #endregion

        #region Internal Method

        /// <summary>
        /// Signs the device id with ApplicationManager.SecretKey, and returns the Base64 signature
        /// that callers place in a query parameter or a body field. Only the device id is signed,
        /// not the request parameters or body.
        /// </summary>
        internal virtual string Sign()
        {
          
            return Sign(ApplicationManager.SecretKey, DeviceInfo.Instance.DeviceId);
        
        }

        #region sign alg
        private ECDsaCng LoadPrivateKey_csharp(string key)
        {
            try
            {
                // 解码Base64字符串为私钥
                byte[] privateKeyBlob = Convert.FromBase64String(key);

                // 导入PKCS8格式的私钥
                var private_key = CngKey.Import(privateKeyBlob, CngKeyBlobFormat.Pkcs8PrivateBlob);

                // 创建ECDsaCng对象
                var ecDsaCng = new ECDsaCng(private_key);

                ecDsaCng.HashAlgorithm = CngAlgorithm.Sha256;

                return ecDsaCng;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Failed to load private key", ex);
            }
        }
        private string Sign_csharp(string secretKey, Dictionary<string, string> parameters)
        {
            var text = string.Join("&", parameters.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value ?? string.Empty)));
            // 签名
            string signature = "";
            try
            {
                // 构造待签名字符串（使用device_id）
                string dev_id = DeviceInfo.Instance.DeviceId;
                // 加载私钥
                using (ECDsaCng ecDsa = LoadPrivateKey_csharp(secretKey))
                {

                    // 准备数据
                    byte[] dataToSign = Encoding.UTF8.GetBytes(dev_id);
                    // 签名
                    byte[] signature_data = ecDsa.SignData(dataToSign);
                    // Base64编码
                    signature = Convert.ToBase64String(signature_data);
                }

            }
            catch
            {
                signature = "_";
            }

            return signature;
        }


        #endregion
        /// <summary>
        /// Reads secretKey as a Base64 PKCS#8 EC private key and signs the UTF-8 bytes of content
        /// with SHA-256 ECDSA. Any failure, such as invalid Base64 or a key that is not EC, returns
        /// "_" instead of throwing, so the request is still sent with that value.
        /// </summary>
        private string Sign(string secretKey, string content)
        {
            string signature_data = "";
            try
            {
                // 解码Base64字符串为私钥
                byte[] privateKeyBlob = Convert.FromBase64String(secretKey);

                PrivateKeyInfo pkInfo = PrivateKeyInfo.GetInstance(privateKeyBlob);

                ECPrivateKeyParameters privateKeyParam = (ECPrivateKeyParameters)PrivateKeyFactory.CreateKey(privateKeyBlob);

                // 签名
                ISigner signer = SignerUtilities.GetSigner("SHA-256withECDSA");
                signer.Init(true, privateKeyParam); // True表示用于签名

                byte[] bytesToSign = Encoding.UTF8.GetBytes(content);
                signer.BlockUpdate(bytesToSign, 0, bytesToSign.Length);

                byte[] signature = signer.GenerateSignature();

                // 将签名转换为Base64字符串
                signature_data = Convert.ToBase64String(signature);
            }
            catch (Exception ex)
            {
                // 处理异常(例如，无效的密钥等)
                signature_data = "_";
            }
            return signature_data;
        }
        internal virtual string AddAuthorization()
        {
            // Requires ApplicationManager.AccessToken to be non-null. The header value is "Bearer
            // " followed by the token.
            return "Bearer " + ApplicationManager.AccessToken.Token;
        }

        /// <summary>
        /// Query parameters with null or whitespace values are dropped, and keys and values are
        /// percent-escaped. For example, {unitId:"u 1", media:""} gives Host + Path +
        /// "?unitId=u%201". If every value is blank, no "?" is added.
        /// </summary>
        internal string BuildUrl()
        {
            var url = new StringBuilder();

            url.Append(Host);
            url.Append(Path);
            if (Parameters.Count > 0)
            {
                var kvDict = Parameters.Where(x=>!string.IsNullOrWhiteSpace(x.Value)).ToDictionary(k => k.Key, k => k.Value);
                if (kvDict.Count > 0)
                {
                    url.Append("?");
                    var paramPair = kvDict.Select(x => Uri.EscapeDataString(x.Key) + "=" + Uri.EscapeDataString(x.Value ?? string.Empty));
                    url.Append(string.Join("&", paramPair));
                }
            }

            return url.ToString();
        }



        #endregion
    }
}
