// Stand-in for the company's delivery web API (CQWebAPI), which can't be had here: the same
// endpoints under /CQWebAPI, doing the work in memory on users and boxes seeded from data.json.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CQWebAPI;

public record User(string UserName, string Password, int OperatorId);
public record Box(string BarCode, int JobId, string OrderNumber, string InvoiceNumber);
public record OffLoadRow(int OffLoadId, int JobId, int OparatorId, string TransactionNumber, DateTime OffLoadDate);
public record Message(string MessageCode, string MessageDescription = null);
public record InsertRequest(string Credentials, string TransactionNumber, string BarCode, int OffLoadType, string OffLoadNumber);
public record CompleteRequest(string Credentials, string TransactionNumber, byte[] Signature, string ReceivedBy);

public class Store
{
    public List<User> Users { get; init; } = new();
    public List<Box> Boxes { get; init; } = new();
    public List<OffLoadRow> Rows { get; } = new();
    public HashSet<string> Completed { get; } = new();
    public int LastOffLoadId { get; set; }

    public bool IsOpen(User user, string transactionNumber) =>
        !Completed.Contains(transactionNumber) && Rows.Any(r => r.OparatorId == user.OperatorId && r.TransactionNumber == transactionNumber);

    public string OpenTransaction(User user) =>
        Rows.FirstOrDefault(r => r.OparatorId == user.OperatorId && !Completed.Contains(r.TransactionNumber))?.TransactionNumber;
}

public static class WebApi
{
    static readonly Message Success = new("SUC");
    static readonly Message UnknownUser = new("ERR", "Wrong user name or password.");

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>
    /// The server with its own data; "--urls" chooses the address (by default localhost:5080).
    /// </summary>
    public static WebApplication Build(params string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (builder.Configuration["urls"] == null)
            builder.WebHost.UseUrls("http://localhost:5080");
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var store = JsonSerializer.Deserialize<Store>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
        builder.Services.AddSingleton(store);
        string key = builder.Configuration["EncryptionKey"] ?? "ENCRYPTION_KEY_PLACEHOLDER";
        var app = builder.Build();

        // The user whose "user;password" the credentials carry, or null.
        User Find(string credentials)
        {
            string[] parts;
            try
            {
                byte[] bytes = Convert.FromHexString(credentials);
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
                parts = Encoding.UTF8.GetString(aes.DecryptCbc(bytes.AsSpan(16), bytes.AsSpan(0, 16))).Split(';', 2);
            }
            catch (Exception e) when (e is ArgumentException or FormatException or CryptographicException)
            {
                return null;
            }
            return store.Users.FirstOrDefault(u => parts.Length == 2 && u.UserName == parts[0] && u.Password == parts[1]);
        }

        IResult WithUser(string credentials, Func<User, object> answer)
        {
            lock (store)
            {
                var user = Find(credentials);
                return Results.Json(user == null ? UnknownUser : answer(user));
            }
        }

        var api = app.MapGroup("/CQWebAPI");
        api.MapGet("/User/AuthenticateUser", (string credentials) => WithUser(credentials, user => Success));

        api.MapGet("/OffLoad/GetTransactionNumber", (string credentials) =>
            WithUser(credentials, user => store.OpenTransaction(user) ?? "None"));

        api.MapGet("/OffLoad/ValidateOrderNumber", (string credentials, string offLoadType, string offLoadNumber) =>
            WithUser(credentials, user =>
                store.Boxes.Any(b => (offLoadType == "Invoice" ? b.InvoiceNumber : b.OrderNumber) == offLoadNumber)
                    ? Success : new Message("ERR", $"{offLoadType} number {offLoadNumber} was not found.")));

        api.MapPost("/OffLoad/InsertOffLoadJob", (InsertRequest request) => WithUser(request.Credentials, user =>
        {
            var box = store.Boxes.FirstOrDefault(b => b.BarCode == request.BarCode);
            if (box == null)
                return new Message("ERR", $"Box {request.BarCode} was not found.");
            // OffLoadType comes in the app's enum order: Order, Job, Shipment, Invoice.
            bool byInvoice = request.OffLoadType == 3;
            if (!string.IsNullOrEmpty(request.OffLoadNumber) && (byInvoice ? box.InvoiceNumber : box.OrderNumber) != request.OffLoadNumber)
                return new Message("ERR", $"Box {request.BarCode} is not in {(byInvoice ? "invoice" : "order")} {request.OffLoadNumber}.");
            if (store.Rows.Any(r => r.JobId == box.JobId))
                return new Message("ERR", $"Box {request.BarCode} is already off-loaded.");
            store.Rows.Add(new OffLoadRow(++store.LastOffLoadId, box.JobId, user.OperatorId, request.TransactionNumber, DateTime.Now));
            return Success;
        }));

        api.MapGet("/OffLoad/SearchOffLoadJob", (string credentials, string transactionNumber) =>
            WithUser(credentials, user => store.Rows.Where(r => r.TransactionNumber == transactionNumber).ToList()));

        api.MapGet("/OffLoad/DeleteOffLoadJob", (string credentials, int offLoadJobId) => WithUser(credentials, user =>
        {
            var row = store.Rows.FirstOrDefault(r => r.OffLoadId == offLoadJobId && r.OparatorId == user.OperatorId && !store.Completed.Contains(r.TransactionNumber));
            if (row == null)
                return new Message("ERR", $"Box {offLoadJobId} is not in your open off-load.");
            store.Rows.Remove(row);
            return Success;
        }));

        api.MapPut("/OffLoad/CompleteOffLoad", (CompleteRequest request) =>
        {
            lock (store)
            {
                var user = Find(request.Credentials);
                if (user == null || request.TransactionNumber == null || !store.IsOpen(user, request.TransactionNumber))
                    return Results.BadRequest();
                store.Completed.Add(request.TransactionNumber);
                app.Logger.LogInformation("Completed {Transaction}: {Boxes} boxes, received by {ReceivedBy}, signature {Bytes} bytes",
                    request.TransactionNumber, store.Rows.Count(r => r.TransactionNumber == request.TransactionNumber), request.ReceivedBy, request.Signature?.Length ?? 0);
                if (request.Signature != null)
                    File.WriteAllBytes(Path.Combine(Path.GetTempPath(), request.TransactionNumber + ".png"), request.Signature);
                return Results.Ok();
            }
        });
        return app;
    }
}
