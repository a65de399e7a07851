using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

/// <summary>
/// Serves one RSS feed on 127.0.0.1 for the tests. Entries can be added while it runs; it answers
/// its current ETag with 304, fails while FailNext is above zero, and with a user set it asks for
/// basic authentication. Like a file server, it sends the feed with its length and a closing newline,
/// which the client doesn't read. What each request carried and got is kept in Requests.
/// </summary>
class FeedServer : IDisposable
{
    readonly HttpListener _listener = new HttpListener();
    readonly List<string> _items = new List<string>();
    public readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
    public readonly string Url;
    public int FailNext;

    public FeedServer(string user = null, string password = null)
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        if (user != null)
        {
            _listener.AuthenticationSchemes = AuthenticationSchemes.Basic;
        }
        _listener.Start();
        Url = "http://127.0.0.1:" + port + "/feed.xml";
        Task.Run(() =>
        {
            while (_listener.IsListening)
            {
                var context = _listener.GetContext();
                var identity = context.User == null ? null : (HttpListenerBasicIdentity)context.User.Identity;
                if (user != null && (identity == null || identity.Name != user || identity.Password != password))
                {
                    respond(context, 401, null, "denied");
                }
                else
                {
                    lock (_items)
                    {
                        respond(context, 200, "\"v" + _items.Count + "\"",
                            "<rss version=\"2.0\"><channel><title>Test feed</title><link>" + Url + "</link>" +
                            string.Concat(_items) + "</channel></rss>");
                    }
                }
            }
        });
    }

    /// <summary>
    /// Adds an entry before the others, as feeds list the newest first.
    /// </summary>
    public void Add(string id, string title)
    {
        lock (_items)
        {
            _items.Insert(0, "<item><guid>" + id + "</guid><title>" + title + "</title><link>http://127.0.0.1/" + id +
                "</link><description>About " + title + "</description><author>" + id + "@127.0.0.1</author>" +
                "<pubDate>Sat, 07 Sep 2002 09:42:31 GMT</pubDate></item>");
        }
    }

    void respond(HttpListenerContext context, int status, string etag, string body)
    {
        var ifNoneMatch = context.Request.Headers["If-None-Match"];
        if (FailNext > 0)
        {
            FailNext--;
            status = 500;
        }
        else if (etag != null && ifNoneMatch == etag)
        {
            status = 304;
        }
        Requests.Add(ifNoneMatch + " " + status);
        context.Response.StatusCode = status;
        if (etag != null)
        {
            context.Response.Headers["ETag"] = etag;
        }
        if (status != 304)
        {
            var bytes = Encoding.UTF8.GetBytes(body + "\n");
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        context.Response.Close();
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
