using System;
using UnityEngine;
using ApiCommon;

namespace ApiProtocol.Client
{
    public partial class ApiMessageHandler
    {
        /// <summary>
        /// Request body: form fields app_id, session_id, seed, command and data
        /// (the request's JSON encrypted with AppKey and AppIV, base64).
        /// </summary>
        private string GetRequestData(BaseRequest baseRequest)
        {
            ProtocolMember member
                = Attribute.GetCustomAttribute(baseRequest.GetType(), typeof(ProtocolMember)) as ProtocolMember;

            Seed++;

            string json = JsonUtility.ToJson(baseRequest);
            string data = Encryptor.AesEncryptBase64(json, AppKey, AppIV);

            return string.Format("app_id={0}&session_id={1}&seed={2}&command={3}&data={4}"
                , Uri.EscapeDataString(AppID)
                , Uri.EscapeDataString(SessionID)
                , Seed
                , Uri.EscapeDataString(member.Command)
                , Uri.EscapeDataString(data));
        }
    }
}
