/*
 * Describes one HTTP call by address, optional JSON body and method. It converts to and from a
 * dictionary so the call can be stored as JSON and replayed later.
 */
using System.Collections.Generic;
using UnityEngine;

public enum RequestMethod
{
    Get,
    Post,
    Put,
    Delete
}

public class ServerRequest
{
    public Dictionary<string, object> data;
    public string url;
    public RequestMethod method;

    protected ServerRequest() { }
    public ServerRequest(string _url, Dictionary<string, object> _data, RequestMethod _method)
    {
        data = _data;
        url = _url;
        method = _method;
    }

    public static ServerRequest FromDict(Dictionary<string, object> data)
    {
        ServerRequest request = new ServerRequest();

        request.data = (Dictionary<string, object>)data["data"];
        request.url = data["url"].ToString();
        // The method is stored as its enum number, so reordering RequestMethod members would
        // change what already stored requests do.
        request.method = (RequestMethod)System.Convert.ToInt32(data["method"]);

        return request;
    }

    public Dictionary<string, object> ToDict()
    {
        Dictionary<string, object> res = new Dictionary<string, object>();

        res.Add("data", data);
        res.Add("url", url);
        res.Add("method", (int)method);

        return res;
    }
}
