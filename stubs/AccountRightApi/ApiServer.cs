// Small working replacement of the accounting API server: serves the company files of a JSON data
// file over HTTP, as the SDK's services read them. Run: dotnet run -- DATAFILE [PREFIX]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace AccountRightApi
{
  public class ApiServer : IDisposable
  {
    public const string DEFAULT_PREFIX = "http://localhost:8090/accountright/";

    private readonly JArray _files;
    private readonly HttpListener _listener = new HttpListener();

    public ApiServer(string data_file, string prefix = DEFAULT_PREFIX)
    {
      _files = JArray.Parse(File.ReadAllText(data_file));
      Prefix = prefix;
      _listener.Prefixes.Add(prefix);
      _listener.Start();
      new Thread(Serve) { IsBackground = true }.Start();
    }

    public string Prefix { get; }

    public static int Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.Error.WriteLine("usage: AccountRightApi DATAFILE [PREFIX]");
        return 2;
      }
      using (var server = new ApiServer(args[0], args.Length > 1 ? args[1] : DEFAULT_PREFIX))
      {
        Console.WriteLine($"Serving {args[0]} at {server.Prefix}");
        Thread.Sleep(Timeout.Infinite);
      }
      return 0;
    }

    private void Serve()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try { context = _listener.GetContext(); }
        catch (Exception) { return; }
        using (var response = context.Response)
        {
          var (status, body) = Answer(context.Request);
          var bytes = Encoding.UTF8.GetBytes(body.ToString());
          response.StatusCode = (int)status;
          response.ContentType = "application/json";
          response.OutputStream.Write(bytes, 0, bytes.Length);
        }
      }
    }

    /// <summary>PREFIX lists the files; PREFIX{Id}/{route}?$top=N&amp;$skip=M returns that slice of the route.</summary>
    private (HttpStatusCode, JToken) Answer(HttpListenerRequest request)
    {
      var rest = (request.Url.AbsolutePath + "/").Substring(new Uri(Prefix).AbsolutePath.Length).Trim('/');
      if (rest == "")
        return (HttpStatusCode.OK, new JArray(_files.Select(f => new JObject
        {
          ["Id"] = f["Id"], ["Name"] = f["Name"], ["ProductVersion"] = f["ProductVersion"], ["Uri"] = Prefix + f["Id"]
        })));

      var parts = rest.Split('/', 2);
      var file = _files.FirstOrDefault(f => string.Equals((string)f["Id"], parts[0], StringComparison.OrdinalIgnoreCase));
      var records = parts.Length == 2 ? file?[parts[1]] as JArray : null;
      if (file == null || records == null)
        return (HttpStatusCode.NotFound, new JObject { ["Message"] = $"Not found: {rest}" });

      var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{file["Username"]}:{file["Password"]}"));
      // Only the company-file token is checked here; this stub ignores the Bearer token and
      // x-myobapi-key header that the real cloud API requires.
      if (request.Headers["x-myobapi-cftoken"] != token)
        return (HttpStatusCode.Unauthorized, new JObject { ["Message"] = "Invalid company file credentials" });

      // Only $skip and $top are read; other OData options the real API accepts, such as $filter,
      // are ignored, so every record of the route is returned.
      int skip = int.Parse(request.QueryString["$skip"] ?? "0");
      int top = int.Parse(request.QueryString["$top"] ?? records.Count.ToString());
      return (HttpStatusCode.OK, new JObject { ["Items"] = new JArray(records.Skip(skip).Take(top)) });
    }

    public void Dispose()
    {
      _listener.Close();
    }
  }
}
