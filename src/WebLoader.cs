using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using System;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

public delegate void ProgressDel(float progress);
public delegate void SaveFile(byte[] data);
public delegate void SaveNewConfigText(string text);
public delegate void ServerResponseDel(string responce);

public class WebLoader : MonoBehaviour
{
    private const string cryptKey = "CRYPT_KEY_PLACEHOLDER";
    private const string sycretKey = "SECRET_KEY_PLACEHOLDER";
    private const string signatureKeyTest = "SIGNATURE_KEY_TEST_PLACEHOLDER";
    private const string signatureKeyProd = "SIGNATURE_KEY_PROD_PLACEHOLDER";
    public const bool isTestServer = false;
    public static string signatureKey { get { return (signatureKeyProd); } }
    public static WebLoader instanse;

    void Awake()
    {
        instanse = this;
    }

    /// <summary>
    /// Takes the second space-separated token of an HTTP status line, so "HTTP/1.1 404 Not Found"
    /// gives 404. A line with fewer than three tokens, or a non-numeric second token, gives 0.
    /// </summary>
    public static int parseResponseCode(string statusLine)
    {
        int code = 0;
        string[] parts = statusLine.Split(' ');
        if (parts.Length < 3)
        {
            return code;
        }
        if (!Int32.TryParse(parts[1], out code))
        {
            return code;
        }
        else
        {
            return code;
        }
    }

    /// <summary>
    /// Signs the concatenation rnd + method + url + body, and the random part goes out as plain
    /// text in Access-Rnd. The body passed here must be the exact string sent, as in
    /// execRequestPut, where dataStr is both signed and uploaded.
    /// </summary>
    public static void signRequest(UnityWebRequest request, string method, string url, string data)
    {
        string rnd = Utils.getRandomStr(10);
        string sourceStr = rnd + method + url + data;
        string resStr = Utils.CalculateHMACSHA256Hash(sourceStr, signatureKey);
        request.SetRequestHeader("Access-Rnd", rnd);
        request.SetRequestHeader("Access-Hash", resStr);
    }

    /// <summary>
    /// Builds the same signature as signRequest but returns it as a header dictionary, because WWW
    /// takes its headers when it is constructed.
    /// </summary>
    public static Dictionary<string, string> getSignetureRequest(string method, string url, string data)
    {
        string rnd = Utils.getRandomStr(10);
        string sourceStr = rnd + method + url + data;
        string resStr = Utils.CalculateHMACSHA256Hash(sourceStr, signatureKey);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("Access-Rnd", rnd);
        headers.Add("Access-Hash", resStr);
        return headers;
    }



    public delegate void GetResponseData(long status, string data);
    public void sendRequestGet(string url, GetResponseData del)
    {
        StartCoroutine(execRequestGet(url, del));
    }
    IEnumerator execRequestGet(string url, GetResponseData del)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);

        signRequest(www, "GET", url, string.Empty);

        yield return www.SendWebRequest();
        if (del != null)
        {
            // A response code of 0 means no HTTP response arrived, for example after a network
            // failure, so it is reported as 500. The body text is still passed in that case.
            del(www.responseCode == 0 ? 500 : www.responseCode, www.downloadHandler.text);
        }
        www.Dispose();
    }
    public void sendRequestPut(string url, Dictionary<string, object> param, GetResponseData del)
    {
        StartCoroutine(execRequestPut(url, param, del));
    }
    IEnumerator execRequestPut(string url, Dictionary<string, object> param, GetResponseData del)
    {
        // A null param still sends and signs "{}", which keeps the signed string equal to the
        // uploaded body.
        var dataStr = param != null ? MiniJSON.Json.Serialize(param) : "{}";
        UnityWebRequest www = UnityWebRequest.Put(url, dataStr);
        www.SetRequestHeader("Content-Type", "application/json");
        signRequest(www, "PUT", url, dataStr);
        yield return www.SendWebRequest();
        if (del != null)
        {
            del(www.responseCode == 0 ? 500 : www.responseCode, www.downloadHandler.text);
        }
        www.Dispose();
    }
    public void sendRequestDelete(string url, GetResponseData del)
    {
        StartCoroutine(execRequestDelete(url, del));
    }
    IEnumerator execRequestDelete(string url, GetResponseData del)
    {
        UnityWebRequest www = UnityWebRequest.Delete(url);
        signRequest(www, "DELETE", url, string.Empty);
        yield return www.SendWebRequest();
        if (del != null)
        {
            // UnityWebRequest.Delete attaches no download handler, so only the status is passed
            // on.
            del(www.responseCode == 0 ? 500 : www.responseCode, string.Empty);
        }
        www.Dispose();
    }
    public void sendRequestPost(string url, Dictionary<string, object> param, GetResponseData del)
    {
        StartCoroutine(execRequestPost(url, param, del));
    }
    IEnumerator execRequestPost(string url, Dictionary<string, object> data, GetResponseData del)
    {
        string dataStr = data != null ? MiniJSON.Json.Serialize(data) : "{}";

        Dictionary<string, string> headers = getSignetureRequest("POST", url, dataStr);
        headers.Add("Content-Type", "application/json");

        WWW www = new WWW(url, Encoding.ASCII.GetBytes(dataStr), headers);

        yield return www;

        if (del != null) {
            // WWW exposes the status line under the STATUS header. Without that header the
            // callback gets 500.
            if (www.responseHeaders.ContainsKey("STATUS"))
            {
                del(parseResponseCode(www.responseHeaders ["STATUS"]), www.text);
            }
            else
            {                
                del(500, www.text);
            }
        }
        www.Dispose();
    }

    IEnumerator loadConfigFromUrlParam(string url, Dictionary<string, object> param, SaveNewConfigText func)
    {
        WWWForm form = new WWWForm();
        // Each value is posted as its ToString() text. A null param, or any null value, throws
        // before the request starts.
        foreach (KeyValuePair<string, object> pair in param)
        {
            form.AddField(pair.Key, pair.Value.ToString());
        }
        WWW www = new WWW(url, form);
        yield return www;
        func(www.text);
        www.Dispose();
    }
    public void loadDataParam(string url,
        Dictionary<string, object> param, SaveNewConfigText func)
    {
        StartCoroutine(loadConfigFromUrlParam(url, param, func));
    }

    IEnumerator loadFileFromUrl(string url, SaveFile func, ProgressDel pr)
    {
        WWW www = new WWW(url);
        
        while (!www.isDone)
        {
            // Progress is reported about every 0.2 seconds while the download runs. pr is called
            // without a null check.
            pr(www.progress);
            yield return new WaitForSeconds(0.2f);
        }

        if (www.error != null)
        {
            // On error func receives null instead of bytes, so callers must treat null as failure.
            func(null);
        }
        else
        {
            func(www.bytes);
        }
        www.Dispose();
    }

    public void loadFile(string url, SaveFile func, ProgressDel pr)
    {
        StartCoroutine(loadFileFromUrl(url, func, pr));
    }

    public static void SendDataToServer(string action, string service, Dictionary<string, object> data, ServerResponseDel del)
    {
        // Adds rndStr to the caller's own dictionary, so passing the same dictionary a second time
        // throws on the duplicate key. The JSON is Base64-encoded from its UTF-8 bytes and then
        // encrypted with the Base64 form of cryptKey and a freshly generated IV. The ciphertext
        // followed by sycretKey is then MD5-hashed.
        string rnd = Utils.getRandomStr(10);
        data.Add("rndStr", rnd);
        string jsonStr = MiniJSON.Json.Serialize(data);

        string keyiv = Utils.GenerateKeyIV();

        string encData = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonStr));

        string strOutput = Utils.EncryptString(encData, Convert.ToBase64String(Encoding.UTF8.GetBytes(cryptKey)), keyiv);

        string hashStr = Utils.CalculateMD5Hash(strOutput + sycretKey);

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("action", action);
        param.Add("data", strOutput);
        param.Add("hash", hashStr);
        param.Add("iv", keyiv);

        // The request goes through instanse, so a WebLoader must have run Awake before this static
        // method is called.
        instanse.loadDataParam("http://www.app-backend.example/" + service, param, (string configStr) => {
            Debug.Log ("SendDataToServer configStr = " + configStr);

            // Anything before the first '{' is dropped, so the reply ok{"a":1} becomes {"a":1}. A
            // reply with no brace yields an empty string.
            int len = configStr.Length;
            int delPos = configStr.IndexOf("{");
            if (delPos < 0) {
                del(string.Empty);
                return;
            }
            configStr = configStr.Substring(delPos, len - delPos);

            del(configStr);
        });
    }
}
