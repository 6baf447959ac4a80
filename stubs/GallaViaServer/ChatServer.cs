// Stands in for the chat web service that GallaVia.RenviNix talks to: the HTTP side. It reads the
// posted forms (url-encoded or multipart), hands them to ChatService and writes its <user> reply;
// a GET returns a stored file.
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GallaViaServer;

public class ChatServer
{
    private readonly HttpListener listener = new HttpListener();
    private readonly ChatService service;
    private readonly string basePath;

    public ChatServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
        service = new ChatService(prefix);
        basePath = new Uri(prefix).AbsolutePath;
    }

    public void Start()
    {
        listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; }
            ThreadPool.QueueUserWorkItem(_ => Handle(context));
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url.AbsolutePath.Substring(basePath.Length);
            if (context.Request.HttpMethod == "GET")
            {
                var file = service.GetFile(path);
                if (file == null)
                    response.StatusCode = 404;
                else
                    response.OutputStream.Write(file);
                return;
            }

            using var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            XElement reply;
            try
            {
                reply = service.Answer(path, ReadForm(context.Request.ContentType, body.ToArray()));
            }
            catch (ServiceError error)
            {
                reply = new XElement("user", new XElement("error", error.Message));
            }
            var bytes = Encoding.UTF8.GetBytes(new XDocument(reply).ToString());
            response.ContentType = "text/xml; charset=utf-8";
            response.OutputStream.Write(bytes);
        }
        finally
        {
            response.Close();
        }
    }

    private static Form ReadForm(string contentType, byte[] body)
    {
        var form = new Form();
        var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)");
        if (!boundary.Success)
        {
            foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                if (equals > 0)
                    form.Fields.Add(KeyValuePair.Create(Uri.UnescapeDataString(pair[..equals]), Uri.UnescapeDataString(pair[(equals + 1)..])));
            }
            return form;
        }

        // Each part begins at CRLF--boundary; a ';' may follow the field name, as EditProfile
        // writes it.
        var delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value);
        var data = Encoding.ASCII.GetBytes("\r\n").Concat(body).ToArray();
        var start = data.AsSpan().IndexOf(delimiter);
        while (start >= 0)
        {
            var partStart = start + delimiter.Length;
            var next = data.AsSpan(partStart).IndexOf(delimiter);
            var partEnd = next < 0 ? data.Length : partStart + next;
            var part = data.AsSpan(partStart, partEnd - partStart);
            var headerEnd = part.IndexOf("\r\n\r\n"u8);
            if (headerEnd >= 0)
            {
                var headers = Encoding.UTF8.GetString(part[..headerEnd]);
                var name = Regex.Match(headers, "\\bname=\"([^\"]*)\"").Groups[1].Value;
                var fileName = Regex.Match(headers, "\\bfilename=\"([^\"]*)\"");
                var value = part[(headerEnd + 4)..];
                if (fileName.Success)
                {
                    form.FileName = fileName.Groups[1].Value;
                    form.FileData = value.ToArray();
                }
                else
                {
                    form.Fields.Add(KeyValuePair.Create(name, Encoding.UTF8.GetString(value)));
                }
            }
            start = next < 0 ? -1 : partEnd;
        }
        return form;
    }
}

public class Form
{
    public List<KeyValuePair<string, string>> Fields { get; } = new List<KeyValuePair<string, string>>();
    public string FileName { get; set; }
    public byte[] FileData { get; set; }

    // The first value of the field; a field can come twice, as person_id does in msg/recent/.
    public string this[string name]
    {
        get { return Values(name).FirstOrDefault(); }
    }

    public IEnumerable<string> Values(string name)
    {
        return Fields.Where(f => f.Key == name).Select(f => f.Value);
    }
}

public class ServiceError : Exception
{
    public ServiceError(string message) : base(message)
    {
    }
}
