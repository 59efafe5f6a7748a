// Stand-in for two servers that can't be had here: Dialpad's REST API (/api/v2) and the relay that
// receives Dialpad's webhook posts and pushes each event to the device over a websocket. It answers
// from its data file (company.json) and from what it is sent and holds. Loopback only.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Channels;

namespace DialpadServer;

public record Token(string Value, DateTime Expires);

public record UserDevice(string Id, string Type, string DisplayName);

public record User(string Id, string FirstName, string LastName, string[] Emails, string[] PhoneNumbers, UserDevice[] Devices, Token[] Tokens)
{
    public string Name => FirstName + " " + LastName;
}

public record Webhook(string Id, string HookUrl);

public record Subscription(string Id, string TargetId, string[] CallStates, bool Enabled, bool GroupCallsOnly, Webhook Webhook);

/// <summary>One user's side of a call, with Dialpad's state and the other party as its contact.</summary>
public class Leg
{
    public long Id { get; init; }
    public long CallGroup { get; init; }
    public User User { get; init; }
    public string Direction { get; init; }
    public string ContactName { get; init; }
    public string ContactPhone { get; init; }
    public string ContactEmail { get; init; }
    public DateTime Started { get; init; }
    public DateTime? Ended { get; set; }
    public string State { get; set; }
    public string DeviceId { get; set; }
}

public class Server
{
    private class StatsRequest
    {
        public string TargetId;
        public int DaysAgoStart, DaysAgoEnd, Polls;
    }

    private static readonly JsonSerializerOptions DataOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
    private readonly object sync = new();
    private readonly User[] users;
    private readonly List<Leg> legs = new();
    private readonly List<Webhook> webhooks = new();
    private readonly List<Subscription> subscriptions = new();
    private readonly Dictionary<string, StatsRequest> stats = new();
    private readonly HashSet<int> listeningPorts = new();
    private readonly List<WebSocket> sockets = new();
    private readonly SemaphoreSlim sendLock = new(1, 1);
    private readonly Channel<(string Url, string Json)> events = Channel.CreateUnbounded<(string, string)>();
    private readonly HttpClient http = new();
    private long nextId = 7000000;
    private string apiBase;

    public Server(string dataFile)
    {
        users = JsonSerializer.Deserialize<JsonObject>(File.ReadAllText(dataFile))["users"].Deserialize<User[]>(DataOptions);
    }

    public Leg[] Legs { get { lock (sync) return legs.ToArray(); } }

    public Webhook[] Webhooks { get { lock (sync) return webhooks.ToArray(); } }

    public Subscription[] Subscriptions { get { lock (sync) return subscriptions.ToArray(); } }

    public int WebsocketClients => Clients().Length;

    public static async Task Main(string[] args)
    {
        string api = args.SkipWhile(a => a != "--api").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5080";
        string relay = args.SkipWhile(a => a != "--relay").Skip(1).FirstOrDefault() ?? "http://127.0.0.1:5081";
        var server = new Server(Path.Combine(AppContext.BaseDirectory, "company.json"));
        await server.StartAsync(api, relay);
        Console.WriteLine($"API at {api}/api/v2, relay at {relay}. Commands: ring <user-id> <from-number>, answer <call-id>, hangup <call-id>");
        for (string line; (line = Console.ReadLine()) != null;)
        {
            try
            {
                Console.WriteLine(server.Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        await Task.Delay(Timeout.Infinite);
    }

    private string Command(string[] words)
    {
        switch (words.FirstOrDefault())
        {
            case "ring" when words.Length == 3:
                return "ringing, call " + Ring(words[1], words[2]);
            case "answer" when words.Length == 2:
                Answer(long.Parse(words[1]));
                return "connected";
            case "hangup" when words.Length == 2:
                Hangup(long.Parse(words[1]));
                return "hung up";
            default:
                return "commands: ring <user-id> <from-number>, answer <call-id>, hangup <call-id>";
        }
    }

    public async Task StartAsync(string apiUrl, string relayUrl)
    {
        apiBase = apiUrl.TrimEnd('/');
        _ = Task.Run(PostEvents);
        await StartRelay(relayUrl);
        WebApplication app = Build(apiUrl);
        app.MapGet("/avatars/{id}.svg", (string id) => FindUser(id) is User user
            ? Results.Text($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"64\" height=\"64\"><circle cx=\"32\" cy=\"32\" r=\"32\" fill=\"#5a3fd6\"/><text x=\"32\" y=\"40\" font-size=\"24\" text-anchor=\"middle\" fill=\"#fff\">{user.FirstName[0]}{user.LastName[0]}</text></svg>", "image/svg+xml")
            : Results.NotFound());
        app.MapGet("/stats-files/{id}.csv", (string id) => StatsCsv(id) is string csv ? Results.Text(csv, "text/csv") : Results.NotFound());
        RouteGroupBuilder api = app.MapGroup("/api/v2");
        api.AddEndpointFilter(async (context, next) =>
        {
            string header = context.HttpContext.Request.Headers.Authorization;
            string value = header != null && header.StartsWith("Bearer ") ? header.Substring(7) : null;
            Token token = users.SelectMany(u => u.Tokens).FirstOrDefault(t => t.Value == value);
            if (token == null)
            {
                return Results.Json(new { error = "invalid access token" }, statusCode: 401);
            }
            if (token.Expires < DateTime.UtcNow)
            {
                return Results.Json(new { error = "the access token has expired" }, statusCode: 401);
            }
            context.HttpContext.Items["me"] = users.First(u => u.Tokens.Contains(token));
            return await next(context);
        });
        // All users come back in one list with no cursor; Dialpad's list endpoints give a page of
        // items with a cursor for the next page.
        api.MapGet("/users", () => new { items = users.Select(UserJson) });
        api.MapGet("/users/{id}", (HttpContext context, string id) => Me(context, id) is User user ? Results.Json(UserJson(user)) : Results.NotFound());
        api.MapGet("/users/{id}/devices", (HttpContext context, string id) => Me(context, id) is User user
            ? Results.Json(new { items = user.Devices.Select(d => new { id = d.Id, type = d.Type, display_name = d.DisplayName, user_id = user.Id }) })
            : Results.NotFound());
        api.MapGet("/webhooks", () => new { items = Webhooks.Select(WebhookJson) });
        // Any secret in the body is ignored, so signature is always null and events are posted as
        // plain JSON, while Dialpad answers a secret with a signature and then sends events as
        // signed JWTs. Unlike Dialpad, a hook on a port not yet served also starts a relay on that
        // port.
        api.MapPost("/webhooks", async (JsonObject body) =>
        {
            var hookUri = new Uri((string)body["hook_url"]);
            var webhook = new Webhook(NextId().ToString(), hookUri.ToString());
            bool listen;
            lock (sync)
            {
                webhooks.Add(webhook);
                listen = listeningPorts.Add(hookUri.Port);
            }
            Console.WriteLine("webhook " + webhook.Id + " made for " + webhook.HookUrl);
            if (listen)
            {
                await StartRelay($"{hookUri.Scheme}://{hookUri.Host}:{hookUri.Port}");
            }
            return WebhookJson(webhook);
        });
        api.MapGet("/subscriptions", (string user_id) => new { items = Subscriptions.Where(s => s.TargetId == user_id).Select(SubscriptionJson) });
        api.MapPost("/subscriptions", (JsonObject body) =>
        {
            Webhook webhook = Webhooks.FirstOrDefault(w => w.Id == (string)body["webhook_id"]);
            if (webhook == null)
            {
                return Results.BadRequest(new { error = "unknown webhook" });
            }
            var subscription = new Subscription(NextId().ToString(), (string)body["target_id"], body["call_states"]?.AsArray().Select(s => (string)s).ToArray() ?? [],
                (bool?)body["enabled"] ?? true, (bool?)body["group_calls_only"] ?? false, webhook);
            lock (sync)
            {
                subscriptions.Add(subscription);
            }
            return Results.Json(SubscriptionJson(subscription));
        });
        api.MapPost("/call", (JsonObject body) =>
        {
            User user = FindUser((string)body["user_id"]);
            string deviceId = (string)body["device_id"];
            if (user == null || !user.Devices.Any(d => d.Id == deviceId))
            {
                return Results.BadRequest(new { error = "unknown user or device, or the device is not the user's" });
            }
            return Results.Json(new { call_id = MakeCall(user, deviceId, (string)body["phone_number"]).ToString() });
        });
        api.MapPost("/call/{id}/transfer", (long id, JsonObject body) =>
        {
            string number = (string)body["transfer_to_number"];
            return Transfer(id, number)
                ? Results.Json(new { call_id = id.ToString(), transferred_to_number = number, transferred_to_state = (string)body["transfer_state"] })
                : Results.NotFound(new { error = "no such call in progress" });
        });
        api.MapPost("/stats", (JsonObject body) =>
        {
            string id = NextId().ToString();
            lock (sync)
            {
                stats[id] = new StatsRequest { TargetId = (string)body["target_id"], DaysAgoStart = (int?)body["days_ago_start"] ?? 0, DaysAgoEnd = (int?)body["days_ago_end"] ?? 0 };
            }
            return new { already_started = false, request_id = id };
        });
        api.MapGet("/stats/{id}", (string id) =>
        {
            lock (sync)
            {
                if (!stats.TryGetValue(id, out StatsRequest request))
                {
                    return Results.NotFound();
                }
                return ++request.Polls == 1
                    ? Results.Json(new { status = "processing", file_type = "csv", download_url = (string)null })
                    : Results.Json(new { status = "complete", file_type = "csv", download_url = $"{apiBase}/stats-files/{id}.csv" });
            }
        });
        await app.StartAsync();
    }

    /// <summary>Places a call for the user; a number of another user rings that user. Answers the caller's leg id.</summary>
    public long MakeCall(User user, string deviceId, string number)
    {
        lock (sync)
        {
            long group = NextId();
            User callee = UserByNumber(number);
            Leg leg = AddLeg(group, user, "outbound", callee?.Name ?? number, number, callee?.Emails[0] ?? "", "calling");
            leg.DeviceId = deviceId;
            if (callee != null)
            {
                AddLeg(group, callee, "inbound", user.Name, user.PhoneNumbers[0], user.Emails[0], "ringing");
            }
            return leg.Id;
        }
    }

    /// <summary>Rings the user from an outside number. Answers the new leg's id.</summary>
    public long Ring(string userId, string fromNumber)
    {
        lock (sync)
        {
            User user = FindUser(userId) ?? throw new ArgumentException("unknown user " + userId);
            return AddLeg(NextId(), user, "inbound", fromNumber, fromNumber, "", "ringing").Id;
        }
    }

    public void Answer(long legId)
    {
        SetCallState(legId, "connected");
    }

    public void Hangup(long legId)
    {
        SetCallState(legId, "hangup");
    }

    /// <summary>Ends the leg and rings the user whose number it is, with the leg's other party as contact.</summary>
    public bool Transfer(long legId, string number)
    {
        lock (sync)
        {
            Leg leg = legs.FirstOrDefault(l => l.Id == legId && l.Ended == null);
            if (leg == null)
            {
                return false;
            }
            SetState(leg, "hangup");
            if (UserByNumber(number) is User target)
            {
                AddLeg(leg.CallGroup, target, "inbound", leg.ContactName, leg.ContactPhone, leg.ContactEmail, "ringing");
            }
            return true;
        }
    }

    private void SetCallState(long legId, string state)
    {
        lock (sync)
        {
            long group = legs.FirstOrDefault(l => l.Id == legId)?.CallGroup ?? throw new ArgumentException("unknown call " + legId);
            foreach (Leg leg in legs.Where(l => l.CallGroup == group && l.Ended == null).ToArray())
            {
                SetState(leg, state);
            }
        }
    }

    private Leg AddLeg(long group, User user, string direction, string contactName, string contactPhone, string contactEmail, string state)
    {
        var leg = new Leg { Id = NextId(), CallGroup = group, User = user, Direction = direction, ContactName = contactName, ContactPhone = contactPhone, ContactEmail = contactEmail, Started = DateTime.UtcNow };
        legs.Add(leg);
        SetState(leg, state);
        return leg;
    }

    /// <summary>Sets the leg's state and queues its call event for each subscription that asks for it.</summary>
    private void SetState(Leg leg, string state)
    {
        leg.State = state;
        if (state == "hangup")
        {
            leg.Ended = DateTime.UtcNow;
        }
        // An event carries only these fields and one of four states, calling, ringing, connected
        // or hangup; Dialpad's call events carry more fields and more states.
        string json = JsonSerializer.Serialize(new
        {
            call_id = leg.Id,
            state,
            direction = leg.Direction,
            date_started = new DateTimeOffset(leg.Started).ToUnixTimeMilliseconds(),
            target = new { id = leg.User.Id, name = leg.User.Name, phone = leg.User.PhoneNumbers[0], email = leg.User.Emails[0], type = "user" },
            contact = new { name = leg.ContactName, phone = leg.ContactPhone }
        });
        foreach (Subscription subscription in subscriptions.Where(s => s.Enabled && s.TargetId == leg.User.Id && (s.CallStates.Contains(state) || s.CallStates.Contains("all"))))
        {
            events.Writer.TryWrite((subscription.Webhook.HookUrl, json));
        }
    }

    /// <summary>Posts the queued events one after another, so that they arrive in order.</summary>
    private async Task PostEvents()
    {
        await foreach ((string url, string json) in events.Reader.ReadAllAsync())
        {
            try
            {
                using HttpResponseMessage response = await http.PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json"));
            }
            catch (HttpRequestException ex)
            {
                Console.Error.WriteLine("event not delivered to " + url + ": " + ex.Message);
            }
        }
    }

    /// <summary>The relay: takes websocket clients, and sends each event posted to it to all of them.</summary>
    private async Task StartRelay(string url)
    {
        lock (sync)
        {
            listeningPorts.Add(new Uri(url).Port);
        }
        WebApplication app = Build(url);
        app.UseWebSockets();
        app.Run(async context =>
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                using WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
                lock (sockets)
                {
                    sockets.Add(socket);
                }
                var buffer = new byte[1024];
                while (socket.State == WebSocketState.Open && (await socket.ReceiveAsync(buffer, CancellationToken.None)).MessageType != WebSocketMessageType.Close)
                {
                }
                lock (sockets)
                {
                    sockets.Remove(socket);
                }
                if (socket.State == WebSocketState.CloseReceived)
                {
                    await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
                }
            }
            else if (HttpMethods.IsPost(context.Request.Method))
            {
                byte[] text = Encoding.UTF8.GetBytes(await new StreamReader(context.Request.Body).ReadToEndAsync());
                await sendLock.WaitAsync();
                try
                {
                    foreach (WebSocket socket in Clients())
                    {
                        await socket.SendAsync(text, WebSocketMessageType.Text, true, CancellationToken.None);
                    }
                }
                finally
                {
                    sendLock.Release();
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }
        });
        await app.StartAsync();
    }

    private WebSocket[] Clients()
    {
        lock (sockets)
        {
            return sockets.Where(s => s.State == WebSocketState.Open).ToArray();
        }
    }

    private string StatsCsv(string id)
    {
        lock (sync)
        {
            if (!stats.TryGetValue(id, out StatsRequest request))
            {
                return null;
            }
            DateTime from = DateTime.UtcNow.Date.AddDays(-request.DaysAgoStart), to = DateTime.UtcNow.Date.AddDays(1 - request.DaysAgoEnd);
            var csv = new StringBuilder("call_id,date_started,date_ended,direction,name,email,external_number\n");
            foreach (Leg leg in legs.Where(l => l.User.Id == request.TargetId && l.Ended != null && l.Started >= from && l.Started < to))
            {
                csv.AppendJoin(',', new[] { leg.Id.ToString(), leg.Started.ToString("yyyy-MM-dd HH:mm:ss"), leg.Ended.Value.ToString("yyyy-MM-dd HH:mm:ss"), leg.Direction, leg.ContactName, leg.ContactEmail, leg.ContactPhone }
                    .Select(f => f.Contains(',') || f.Contains('"') ? "\"" + f.Replace("\"", "\"\"") + "\"" : f)).Append('\n');
            }
            return csv.ToString();
        }
    }

    private static WebApplication Build(string url)
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(url);
        return builder.Build();
    }

    private long NextId()
    {
        return Interlocked.Increment(ref nextId);
    }

    private User FindUser(string id)
    {
        return users.FirstOrDefault(u => u.Id == id);
    }

    private User Me(HttpContext context, string id)
    {
        return id == "me" ? (User)context.Items["me"] : FindUser(id);
    }

    private User UserByNumber(string number)
    {
        return users.FirstOrDefault(u => u.PhoneNumbers.Contains(number));
    }

    private object UserJson(User user)
    {
        return new { id = user.Id, first_name = user.FirstName, last_name = user.LastName, emails = user.Emails, phone_numbers = user.PhoneNumbers, image_url = $"{apiBase}/avatars/{user.Id}.svg", state = "active" };
    }

    private static object WebhookJson(Webhook webhook)
    {
        return new { id = webhook.Id, hook_url = webhook.HookUrl, signature = (object)null };
    }

    private static object SubscriptionJson(Subscription subscription)
    {
        return new { id = subscription.Id, call_states = subscription.CallStates, enabled = subscription.Enabled, group_calls_only = subscription.GroupCallsOnly, webhook = WebhookJson(subscription.Webhook) };
    }
}
