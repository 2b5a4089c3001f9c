// Stand-in for the iiko server and the quality-control server: one small HTTP server on this
// machine with the endpoints that the plug-in calls.
//   iiko: GET /resto/api/auth?login=...&pass=<hex SHA-1> answers a key;
//         GET /resto/api/v2/entities/products/list?key=... answers the products data file.
//   quality control: a POST of a weighing record, at any path, is kept as <KitchenItemGuid>.json.
//   GET / answers 200, for the plug-in's connection check.
// Usage: Servers <prefix, such as http://127.0.0.1:18085/> <products.json> <records folder> <login> <password>
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public class StandInServer : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly ConcurrentDictionary<string, bool> keys = new ConcurrentDictionary<string, bool>();
    private readonly string productsFile;
    private readonly string recordsFolder;
    private readonly string login;
    private readonly string passwordHash;

    public StandInServer(string prefix, string productsFile, string recordsFolder, string login, string password)
    {
        listener.Prefixes.Add(prefix);
        this.productsFile = productsFile;
        this.recordsFolder = Directory.CreateDirectory(recordsFolder).FullName;
        this.login = login;
        passwordHash = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(password)));
        listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        using (new StandInServer(args[0], args[1], args[2], args[3], args[4]))
        {
            Console.WriteLine($"Stand-in servers listen at {args[0]} until stopped.");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() => listener.Close();

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
            {
                return;
            }

            _ = Task.Run(() => Respond(context));
        }
    }

    private void Respond(HttpListenerContext context)
    {
        var (status, body) = context.Request.HttpMethod == "POST" ? Keep(context.Request) : Answer(context.Request);
        var bytes = Encoding.UTF8.GetBytes(body);
        try
        {
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
        catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
        {
            // The client went away before the answer was written.
        }
    }

    private (int, string) Answer(HttpListenerRequest request)
    {
        switch (request.Url.AbsolutePath)
        {
            case "/":
                return (200, "ok");
            case "/resto/api/auth":
                if (request.QueryString["login"] != login || !string.Equals(request.QueryString["pass"], passwordHash, StringComparison.OrdinalIgnoreCase))
                {
                    return (401, "Wrong login or password");
                }

                var key = Guid.NewGuid().ToString();
                keys[key] = true;
                return (200, key);
            case "/resto/api/v2/entities/products/list":
                return keys.ContainsKey(request.QueryString["key"] ?? "") ? (200, File.ReadAllText(productsFile)) : (401, "Unknown key");
            default:
                return (404, "Not found");
        }
    }

    /// <summary>
    /// Keeps a weighing record with a kitchen item guid and an image, as RequestObj serializes it.
    /// </summary>
    private (int, string) Keep(HttpListenerRequest request)
    {
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
        {
            body = reader.ReadToEnd();
        }

        try
        {
            var record = JsonDocument.Parse(body).RootElement;
            var guid = Guid.Parse(record.GetProperty("KitchenItemGuid").GetString());
            if (Convert.FromBase64String(record.GetProperty("Base64Img").GetString()).Length == 0)
            {
                return (400, "The record has no image");
            }

            File.WriteAllText(Path.Combine(recordsFolder, guid + ".json"), body);
            Console.WriteLine($"Kept the weighing record of kitchen item {guid}");
            return (201, guid.ToString());
        }
        catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException || e is ArgumentNullException)
        {
            return (400, "Not a weighing record: " + e.Message);
        }
    }
}
