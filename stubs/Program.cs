// Stand-in for the two servers the program talks to, for tests on this machine: the file exchange
// service (WCF WSHttpBinding over HTTPS, SOAP 1.2 with MTOM) and the update server. Not the real
// services: it holds only what the program calls, in memory.
// Options: --cert and --key (PEM files), --data (accounts and message types), --updates (folder
// with one sub-folder per application) and --updatekey (the update server's key).
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

var builder = WebApplication.CreateBuilder(args);
var config = builder.Configuration;
var certificate = X509Certificate2.CreateFromPemFile(config["cert"]!, config["key"]!);
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(certificate)));
builder.Logging.ClearProviders();
var app = builder.Build();

var exchange = new Exchange(config["data"]!);
var updates = new Updates(config["updates"]!, config["updatekey"]!);
app.MapPost("/FileExchangeService.svc", exchange.Handle);
app.MapGet("/UpdateService/", ctx => updates.List(ctx));
app.MapGet("/UpdateService/file.aspx", ctx => updates.File(ctx));
app.MapGet("/UpdateService/appUpdater.aspx", ctx => updates.Updater(ctx));
app.Run();

/// <summary>
/// The exchange service: reads the MTOM request, dispatches on its WS-Addressing action and
/// answers in MTOM with the operation's reply, or a SOAP fault.
/// </summary>
class Exchange
{
    static readonly XNamespace Soap = "http://www.w3.org/2003/05/soap-envelope";
    static readonly XNamespace Addressing = "http://www.w3.org/2005/08/addressing";
    static readonly XNamespace Xop = "http://www.w3.org/2004/08/xop/include";
    static readonly XNamespace Tempuri = "http://tempuri.org/";
    static readonly XNamespace Classes = "http://schemas.datacontract.org/2004/07/FileExchangeWebService.Classes";
    static readonly XNamespace Arrays = "http://schemas.microsoft.com/2003/10/Serialization/Arrays";
    static readonly XNamespace Instance = "http://www.w3.org/2001/XMLSchema-instance";

    record Account(string Key, int Id, string Name);
    record StoredFile(int Id, string OwnerKey, string MessageType, string Name, byte[] Bytes, HashSet<string> DownloadedBy);

    readonly Dictionary<string, Account> accounts = new();
    readonly List<string> messageTypes = new();
    // A setting is kept as its data members by name, the way the client sent them.
    readonly List<SortedDictionary<string, string?>> settings = new();
    readonly List<StoredFile> files = new();
    readonly object sync = new();
    int lastId;

    public Exchange(string dataFile)
    {
        foreach (string line in System.IO.File.ReadAllLines(dataFile))
        {
            string[] f = line.Split('\t');
            if (f[0] == "account") accounts[f[1]] = new Account(f[1], int.Parse(f[2]), f[3]);
            else if (f[0] == "type") messageTypes.Add(f[1]);
        }
    }

    public async Task Handle(HttpContext ctx)
    {
        using var buffer = new MemoryStream();
        await ctx.Request.Body.CopyToAsync(buffer);
        var parts = Mime.Parts(ctx.Request.ContentType ?? "", buffer.ToArray());
        var envelope = XDocument.Load(new MemoryStream(parts[0].Content)).Root!;

        // byte[] members may come as xop:Include references to other MIME parts.
        foreach (var include in envelope.Descendants(Xop + "Include").ToList())
        {
            string id = "<" + Uri.UnescapeDataString(include.Attribute("href")!.Value.Substring(4)) + ">";
            include.Parent!.Value = Convert.ToBase64String(parts.First(p => p.Id == id).Content);
        }

        var header = envelope.Element(Soap + "Header")!;
        string? messageId = header.Element(Addressing + "MessageID")?.Value;
        string action = header.Element(Addressing + "Action")!.Value;
        string op = action.Substring(action.LastIndexOf('/') + 1);
        var request = envelope.Element(Soap + "Body")!.Elements().First();
        XElement? reply;
        try
        {
            reply = Dispatch(op, request);
        }
        catch (InvalidOperationException ex)
        {
            await Reply(ctx, 500, "http://www.w3.org/2005/08/addressing/soap/fault", messageId,
                new XElement(Soap + "Fault",
                    new XElement(Soap + "Code", new XElement(Soap + "Value", "s:Sender")),
                    new XElement(Soap + "Reason", new XElement(Soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), ex.Message))));
            return;
        }
        var response = new XElement(Tempuri + (op + "Response"));
        if (reply != null) response.Add(reply);
        await Reply(ctx, 200, "http://tempuri.org/IFileExchangeService/" + op + "Response", messageId, response);
    }

    /// <summary>
    /// The operation's result element, or null for a void operation or a null result. An
    /// InvalidOperationException becomes a SOAP fault.
    /// </summary>
    XElement? Dispatch(string op, XElement request)
    {
        string Arg(string name) => request.Element(Tempuri + name)?.Value ?? "";
        XElement Result(params object[] content) => new XElement(Tempuri + (op + "Result"), content);

        string key = Arg("FEKey");
        accounts.TryGetValue(key, out Account? account);
        switch (op)
        {
            case "ValidateSecurityKey":
                return Result(account?.Id ?? 0);
            case "GetAccountNameFromFEKey":
                return Result(account?.Name ?? "");
            case "SaveFEApplicationException":
            case "SaveFEServiceException":
                Console.WriteLine(op + ": " + Arg("MethodName") + " | " + Arg("ErrorMessage") + " | " + Arg("StackTrace"));
                return null;
        }
        if (account == null) throw new InvalidOperationException("Unknown security key");

        lock (sync)
        {
            switch (op)
            {
                case "MessageTypes_Get":
                    return Result(new XAttribute(XNamespace.Xmlns + "b", Arrays), messageTypes.Select(t => new XElement(Arrays + "string", t)));

                case "TransferSettings_Get":
                    return Result(DataContract(),
                        settings.Where(s => s["FEKey"] == key && s["Mode"] == Arg("Mode"))
                                .Select(s => new XElement(Classes + "TransferSetting", s.Select(m => Member(m.Key, m.Value)))));

                case "TransferSettings_Update":
                {
                    var setting = new SortedDictionary<string, string?>(StringComparer.Ordinal);
                    foreach (var member in request.Element(Tempuri + "ts")!.Elements())
                        setting[member.Name.LocalName] = member.Attribute(Instance + "nil")?.Value == "true" ? null : member.Value;
                    setting["FEKey"] = key;
                    if (setting["Id"] == "0") setting["Id"] = (++lastId).ToString();
                    else settings.RemoveAll(s => s["FEKey"] == key && s["Id"] == setting["Id"]);
                    settings.Add(setting);
                    return Result(setting["Id"]!);
                }

                case "TransferSettings_Delete":
                {
                    string id = request.Element(Tempuri + "ts")!.Element(Classes + "Id")!.Value;
                    return Result(settings.RemoveAll(s => s["FEKey"] == key && s["Id"] == id) > 0 ? "true" : "false");
                }

                case "TransferSettings_UpdateStatus":
                    Console.WriteLine("Status of setting " + Arg("settingsId") + " (" + key + "): " + Arg("status"));
                    return null;

                case "FileUpload":
                    files.Add(new StoredFile(++lastId, key, Arg("MessageType"), Arg("FileName"), Convert.FromBase64String(Arg("Binary")), new HashSet<string>()));
                    return null;

                case "FilesAvailableForDownload":
                    return Result(DataContract(),
                        new XElement(Classes + "FileToClientId", new XAttribute(XNamespace.Xmlns + "b", Arrays),
                            files.Where(f => f.MessageType == Arg("MessageType") && f.OwnerKey != key && !f.DownloadedBy.Contains(key))
                                 .Select(f => new XElement(Arrays + "int", f.Id))));

                case "FileDownload":
                {
                    StoredFile file = Find(Arg("FileToClientId"));
                    return Result(DataContract(), Member("Binary", Convert.ToBase64String(file.Bytes)), Member("FileName", file.Name));
                }

                case "FileSetAsDownloaded":
                    Find(Arg("FileToClientId")).DownloadedBy.Add(key);
                    return null;
            }
        }
        throw new InvalidOperationException("Operation " + op + " is not served here");
    }

    StoredFile Find(string id) =>
        files.FirstOrDefault(f => f.Id.ToString() == id) ?? throw new InvalidOperationException("No file " + id);

    static object[] DataContract() => new object[] {
        new XAttribute(XNamespace.Xmlns + "a", Classes), new XAttribute(XNamespace.Xmlns + "i", Instance) };

    static XElement Member(string name, string? value) =>
        value == null ? new XElement(Classes + name, new XAttribute(Instance + "nil", "true")) : new XElement(Classes + name, value);

    static async Task Reply(HttpContext ctx, int status, string action, string? relatesTo, XElement body)
    {
        var envelope = new XElement(Soap + "Envelope",
            new XAttribute(XNamespace.Xmlns + "s", Soap), new XAttribute(XNamespace.Xmlns + "a", Addressing),
            new XElement(Soap + "Header",
                new XElement(Addressing + "Action", new XAttribute(Soap + "mustUnderstand", "1"), action),
                relatesTo == null ? null : new XElement(Addressing + "RelatesTo", relatesTo)),
            new XElement(Soap + "Body", body));
        string boundary = "uuid:" + Guid.NewGuid();
        ctx.Response.StatusCode = status;
        ctx.Response.Headers["MIME-Version"] = "1.0";
        ctx.Response.ContentType = "multipart/related; type=\"application/xop+xml\"; start=\"<http://tempuri.org/0>\"; boundary=\""
            + boundary + "\"; start-info=\"application/soap+xml\"";
        await ctx.Response.WriteAsync("--" + boundary + "\r\nContent-ID: <http://tempuri.org/0>\r\nContent-Transfer-Encoding: 8bit\r\n"
            + "Content-Type: application/xop+xml;charset=utf-8;type=\"application/soap+xml\"\r\n\r\n"
            + envelope.ToString(SaveOptions.DisableFormatting) + "\r\n--" + boundary + "--\r\n");
    }
}

/// <summary>
/// Splits a multipart/related body into its parts, the root part first. A body that is not
/// multipart is one part.
/// </summary>
static class Mime
{
    public record Part(string? Id, byte[] Content);

    public static List<Part> Parts(string contentType, byte[] body)
    {
        // Mono's client leaves the boundary out of the HTTP header and writes the MIME headers
        // at the start of the body instead.
        if (Parameter(contentType, "boundary") == null && body.Length > 0 && body[0] != '<')
        {
            int end = IndexOf(body, "\r\n\r\n"u8.ToArray(), 0);
            contentType = Encoding.ASCII.GetString(body, 0, end).Split("\r\n")
                .First(h => h.StartsWith("Content-Type:", StringComparison.OrdinalIgnoreCase)).Substring(13);
        }
        string? boundary = Parameter(contentType, "boundary");
        if (boundary == null) return new List<Part> { new Part(null, body) };
        string? start = Parameter(contentType, "start");

        byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
        var parts = new List<Part>();
        int at = IndexOf(body, delimiter, 0);
        while (at >= 0)
        {
            int headerStart = at + delimiter.Length;
            if (body.Length >= headerStart + 2 && body[headerStart] == '-' && body[headerStart + 1] == '-') break;
            int headerEnd = IndexOf(body, "\r\n\r\n"u8.ToArray(), headerStart);
            int next = IndexOf(body, delimiter, headerEnd);
            string headers = Encoding.ASCII.GetString(body, headerStart, headerEnd - headerStart);
            string? id = headers.Split("\r\n").FirstOrDefault(h => h.StartsWith("Content-ID:", StringComparison.OrdinalIgnoreCase))?.Substring(11).Trim();
            // The part's content ends before the CRLF that precedes the next delimiter.
            parts.Add(new Part(id, body[(headerEnd + 4)..(next - 2)]));
            at = next;
        }
        int root = Math.Max(0, parts.FindIndex(p => p.Id == start));
        parts.Insert(0, parts[root]);
        parts.RemoveAt(root + 1);
        return parts;
    }

    static string? Parameter(string contentType, string name)
    {
        foreach (string item in contentType.Split(';'))
        {
            string[] pair = item.Trim().Split('=', 2);
            if (pair.Length == 2 && pair[0].Equals(name, StringComparison.OrdinalIgnoreCase)) return pair[1].Trim('"');
        }
        return null;
    }

    static int IndexOf(byte[] data, byte[] pattern, int from) => from < 0 ? -1 : data.AsSpan(from).IndexOf(pattern) is int i && i >= 0 ? from + i : -1;
}

/// <summary>
/// The update server: serves the files of one folder per application to a client with the key.
/// </summary>
class Updates(string root, string key)
{
    public Task List(HttpContext ctx)
    {
        if (!Folder(ctx, out string folder)) return Error(ctx);
        var lines = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f =>
            Path.GetRelativePath(folder, f) + "\t" + new FileInfo(f).Length + "\t" + System.IO.File.GetLastWriteTime(f).ToString("yyyy-MM-dd HH:mm:ss"));
        return ctx.Response.WriteAsync(string.Join("\n", lines));
    }

    public Task File(HttpContext ctx)
    {
        if (!Folder(ctx, out string folder)) return Error(ctx);
        string path = Path.GetFullPath(Path.Combine(folder, ctx.Request.Query["file"].ToString()));
        return path.StartsWith(folder + Path.DirectorySeparatorChar) ? Send(ctx, path) : NotFound(ctx);
    }

    // The updater of an application lies beside its folder, as <app>.updater.exe.
    public Task Updater(HttpContext ctx) => Folder(ctx, out string folder) ? Send(ctx, folder + ".updater.exe") : Error(ctx);

    bool Folder(HttpContext ctx, out string folder)
    {
        string application = ctx.Request.Query["app"].ToString();
        folder = Path.GetFullPath(Path.Combine(root, application));
        return ctx.Request.Query["auth"] == key && application.Length > 0 && !application.Contains("..") && Directory.Exists(folder);
    }

    static Task Error(HttpContext ctx) => ctx.Response.WriteAsync("ERROR\tUnknown application or wrong key");

    static Task Send(HttpContext ctx, string path) => System.IO.File.Exists(path) ? ctx.Response.SendFileAsync(path) : NotFound(ctx);

    static Task NotFound(HttpContext ctx)
    {
        ctx.Response.StatusCode = 404;
        return Task.CompletedTask;
    }
}
