// Stand-in for the web command page (not the real page): answers each POST with the commands
// queued since the last poll, joined by "<br>", then forgets them. Commands are queued one a line
// from standard input, e.g. "RULE:fast|USER:bob".
// Start: dotnet run --project stubs/WebCommandServer [-- PORT]   (default 8080, on 127.0.0.1)
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
var queued = new List<string>();
var listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Web command page listening on http://127.0.0.1:" + port + "/");

new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
        lock (queued) queued.Add(line.Trim());
}) { IsBackground = true }.Start();

while (true)
{
    HttpListenerContext context = listener.GetContext();
    string answer = "";
    if (context.Request.HttpMethod == "POST")
        lock (queued)
        {
            answer = string.Join("<br>", queued);
            queued.Clear();
        }
    byte[] body = Encoding.UTF8.GetBytes(answer);
    context.Response.ContentType = "text/html; charset=utf-8";
    context.Response.OutputStream.Write(body, 0, body.Length);
    context.Response.Close();
}
