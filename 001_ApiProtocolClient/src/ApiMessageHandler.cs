/*
 * Sends API requests to a protocol server over HTTP as Unity coroutines and turns the encoded
 * responses into typed notify objects. A public request method passes its request to
 * ApiMessageRequest, which builds the POST body and runs HttpRequest. When the transport succeeds,
 * it unpacks the response body through GetNotifyResult and then calls the caller's callback with
 * the result and the notify. SetAppKey must run before responses arrive, because the inner notify
 * payload is decrypted with the key and IV it stores.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using ApiCommon;

namespace ApiProtocol.Client
{
    /// <summary>
    /// 서버 API 메시지 프로토콜 핸들러.
    /// 서버의 [Protocol.aspx] 에 HTTP 로 요청을 보낸다.
    /// 응답 Notify 는 메인 스레드에서 콜백으로 전달된다.
    /// </summary>
	public partial class ApiMessageHandler
    {
        private const string TagName = "[ApiMessage]";

        /// <summary>
        /// The 62 characters that random IDs are drawn from; the length of this string sets the
        /// rejection limit in GetRandomID.
        /// </summary>
        private const string scCharSets = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        //프로토콜 URL
        string ApiServerUrl = "http://api.service.example:3100/Protocol.aspx";

        private string AppID;	// 앱 식별자
        private string AppKey;	// 서명키
        /// <summary>
        /// Derived in SetAppKey from the first 16 characters of the MD5 hash string of the app ID.
        /// </summary>
        private string AppIV;	// 암호화 벡터

        private int Seed;		// 시퀀스
        private string SessionID;   // 세션

        private bool is_debug;
        
        //Https Request Timeout
        public int HTTP_REQUEST_TIMEOUT = 30;

        /// <summary>
        /// 세션ID를 생성한다.
        /// 클라이언트에서는 한 세션 동안 변하지 않는 uid 와 같이 사용한다.
        /// </summary>
        public ApiMessageHandler()
        {
            // Sixteen random characters, fixed for the lifetime of this handler instance.
            SessionID = GetRandomID(16);
        }

        /// <summary>
        /// 랜덤으로 ID를 만든다.
        /// </summary>
        public string GetRandomID(int length)
        {
            // Clamps the requested length to 1..256, so a request for 0 yields one character and a
            // request for 300 yields 256.
            if (length < 1)
            {
                length = 1;
            }
            else if (length > 256)
            {
                length = 256;
            }

            RandomNumberGenerator random = RandomNumberGenerator.Create();
            StringBuilder key = new StringBuilder();

            byte[] buffer = new byte[1];
            // This is the largest multiple of the alphabet size not above 256: 256 % 62 is 8, so
            // the limit is 248. Byte values 248 to 255 are discarded, which makes every character
            // equally likely.
            int limit = 256 - (256 % scCharSets.Length);

            while (key.Length < length)
            {
                random.GetBytes(buffer);
                // Rejected bytes add nothing, so the loop keeps drawing fresh bytes until the key
                // reaches the requested length.
                if (buffer[0] >= limit)
                    continue;

                int idx = buffer[0] % scCharSets.Length;
                key.Append(scCharSets[idx]);
            }

            return key.ToString();
        }

        /// <summary>
        /// 서명키와 암호화 벡터를 설정한다.
        /// </summary>
        public void SetAppKey(string app_id, string key)
        {
            AppID = app_id;
            AppKey = key;

            // The IV depends only on the app ID, so handlers given the same app ID share it.
            AppIV = ApiCommon.Encryptor.GetMD5HashString(app_id).Substring(0, 16);
        }

        /// <summary>
        /// 디버그 모드를 설정한다.
        /// </summary>
        public void SetDebugMode(bool is_debug)
        {
            this.is_debug = is_debug;
        }

        /// <summary>
        /// 프로토콜 서버 url 을 설정한다.
        /// </summary>
        public void SetServerUrl(string url)
        {
            ApiServerUrl = url;
        }

        /// <summary>
        /// Unpacks a response body in order: Base64 text, deflate-decompressed, decrypted with the
        /// default AES settings, then parsed as an ApiResult.
        /// </summary>
        private ApiResult GetNotifyResult<Notify>(string result, out Notify notify) where Notify : BaseNotify
        {
            notify = null;
            ApiResult notify_result = null;

            try
            {
                byte[] encoded_json_bytes = Compressor.DeflateDecompress(Convert.FromBase64String(result));
                byte[] encrypted_json = Encryptor.AesDecryptDefault(encoded_json_bytes);
                notify_result = JsonUtility.FromJson<ApiResult>(Encoding.UTF8.GetString(encrypted_json));

                // Only a successful server result that carries data yields a notify; otherwise
                // notify stays null and the outer result is returned as parsed.
                if(notify_result.success == true
                    && false == string.IsNullOrEmpty(notify_result.data))
                {
                    //Notify 해석
                    string json = Encryptor.AesDecryptBase64(notify_result.data, AppKey, AppIV);
                    // The data field is a second Base64 AES layer keyed with AppKey and AppIV.
                    // After parsing, data is overwritten with the decrypted JSON so callers and
                    // debug logs see plain text.
                    notify = JsonUtility.FromJson<Notify>(json);

                    //원본 데이터 추가
                    notify_result.data = json;
                }
            }
            catch (Exception e)
            {
                // Any failure in the chain, such as bad Base64, a failed decryption or bad JSON,
                // is reported as a DataBase_Error result carrying the exception message, with
                // notify left null.
                notify_result = new ApiResult(ErrorType.DataBase_Error, "NotifyResult " + e.Message);
            }

            return notify_result;
        }

        IEnumerator HttpRequest(string url, byte[] postData, System.Action<ApiResult> callback)
        {
            ApiResult result = null;

            //요청 준비
            UnityWebRequest request = null;
            if(postData == null)
            {
                request = UnityWebRequest.Get(url);
                request.method = "GET";
            }
            else
            {
                // Put supplies the body, then the method is switched to POST and a raw upload
                // handler with the same bytes is assigned.
                request = UnityWebRequest.Put(url, postData);
                request.method = "POST";

                UploadHandler upload = new UploadHandlerRaw(postData);
                request.uploadHandler = upload;
            }
            // The timeout is in seconds and is read when each request is built, so changing the
            // field affects only later requests.
            request.timeout = HTTP_REQUEST_TIMEOUT;

            //타임아웃 지원은 Unity 2017.3~ 이다.
            yield return request.Send();

            if(request.isNetworkError == true || request.isHttpError == true)
            {
                int code = (int)request.responseCode;
                // A zero response code means no HTTP response arrived, so it is reported as
                // WebRequest_TimeOut to give that case a single error code.
                if(code == 0)
                {
                    //Unity는 네트웤 에러가 발생할 경우 0 오류를 발생한다.
                    //코드 동작을 맞추기 위해 타임아웃 코드를 셋팅
                    code = (int)ErrorType.WebRequest_TimeOut;
                }

                result = new ApiResult(code, request.error);
            }
            else
            {
                result = new ApiResult((int)ErrorType.NoError, null);
                // The raw body text is passed on undecoded; GetNotifyResult decodes it later.
                result.data = request.downloadHandler.text;
            }

            if(callback != null)
                callback(result);
        }

        /// <summary>
        /// 프로토콜 요청 공통처리 부분
        /// </summary>
        IEnumerator ApiMessageRequest<Notify>(BaseRequest baseRequest, System.Action<ApiResult, Notify> onComplete) where Notify : BaseNotify
        {
            string post_data = GetRequestData(baseRequest);

            //디버그 출력
            if(is_debug)
            {
                // Debug logging looks up the ProtocolMember attribute on the request type so it
                // can print the command together with the request JSON.
                ProtocolMember member 
                    = Attribute.GetCustomAttribute(baseRequest.GetType(), typeof(ProtocolMember)) as ProtocolMember;

                string json = JsonUtility.ToJson(baseRequest);
                Debug.Log(string.Format("{0} {1} : {2}", TagName, member.Command, json));
            }

            yield return HttpRequest
            (
                ApiServerUrl
                , Encoding.UTF8.GetBytes(post_data)
                , new Action<ApiResult>
                (
                    delegate(ApiResult result)
                    {
                        Notify notify = null;
                        ApiResult notify_result = result;

                        //WEB 요청의 성공여부와 서버의 처리 결과를 별도로 확인한다.
                        if(result.success == true)
                        {
                            notify_result = GetNotifyResult<Notify>(result.data, out notify);
                        }
                            
                        //디버그 출력
                        if(is_debug)
                        {
                            //WEB 요청 결과 체크
                            //if success 는 getNotify 내에서 체크하므로 생략.
                            if(result.success == true)
                            {
                                Debug.Log(string.Format("{0} Success : {1}", TagName, notify_result.data));
                            }
                            else
                            {
                                Debug.Log(string.Format("{0} Error : {1} - {2}", TagName, result.code, result.message));
                            }
                        }

                        // The callback runs once per request, after the coroutine resumes with the
                        // HTTP response.
                        if(onComplete != null)
                            onComplete(notify_result, notify);
                    }
                )
            );
        }

        /// <summary>
        /// These wrappers only choose the notify type. Because ApiMessageRequest is an iterator,
        /// nothing is sent until the returned enumerator is run, for example with StartCoroutine.
        /// </summary>
        public IEnumerator ApiPayOrder(ApiPayOrderRequest request, System.Action<ApiResult, ApiPayOrderNotify> onComplete)
        {
            return ApiMessageRequest(request, onComplete);
        }

        public IEnumerator ApiPayCancel(ApiPayCancelRequest request, System.Action<ApiResult, ApiPayCancelNotify> onComplete)
        {
            return ApiMessageRequest(request, onComplete);
        }

        public IEnumerator ApiPayComplete(ApiPayCompleteRequest request, System.Action<ApiResult, ApiPayCompleteNotify> onComplete)
        {
            return ApiMessageRequest(request, onComplete);
        }
    }
}
