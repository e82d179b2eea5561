// A stand-in for Discord's servers, for trying and testing the library here: a gateway at /gateway
// (Hello, Identify answered by READY, heartbeats acknowledged) and the REST calls the bot makes under
// /api/v10/, each recorded with its JSON body. /control/ pushes slash-command invocations and messages
// to the connected bot and reads back everything recorded, in order.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;

// Serves a single connected bot: each new gateway connection replaces the socket that Send writes
// to, gateway sends are serialized and numbered behind one semaphore, and the call log is one list
// behind a lock.
const string BotId = "100", AppId = "200", GuildId = "300", ChannelId = "400", DmChannelId = "500";
const long DiscordEpoch = 1420070400000;

var app = WebApplication.Create(args);
app.UseWebSockets();

var recorded = new List<JsonObject>();
WebSocket? bot = null;
var sequence = 0;
var counter = 0L;
var sendLock = new SemaphoreSlim(1);

// The low 12 bits come from a process-wide counter and the worker and process bits stay zero,
// unlike Discord's snowflakes, which carry them.
string Snowflake() =>
    (((DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - DiscordEpoch) << 22) + Interlocked.Increment(ref counter) % 4096).ToString();

void Record(string call, JsonNode? body)
{
    lock (recorded) recorded.Add(new JsonObject { ["call"] = call, ["body"] = body });
}

async Task Send(int op, JsonNode d, string? type = null)
{
    await sendLock.WaitAsync();
    try
    {
        var payload = new JsonObject { ["op"] = op, ["d"] = d, ["s"] = type is null ? null : ++sequence, ["t"] = type };
        await bot!.SendAsync(Encoding.UTF8.GetBytes(payload.ToJsonString()), WebSocketMessageType.Text, true, default);
    }
    finally { sendLock.Release(); }
}

JsonObject Message(string channelId, string content, JsonObject author) => new()
{
    ["id"] = Snowflake(), ["channel_id"] = channelId, ["content"] = content, ["author"] = author,
    ["timestamp"] = DateTimeOffset.UtcNow.ToString("O"), ["type"] = 0,
};

JsonObject User(string id, bool isBot = false) => new() { ["id"] = id, ["username"] = $"user{id}", ["discriminator"] = "0", ["bot"] = isBot };

JsonObject Ready() => new()
{
    ["v"] = 10, ["session_id"] = Guid.NewGuid().ToString("N"), ["user"] = User(BotId, true),
    ["application"] = new JsonObject { ["id"] = AppId }, ["private_channels"] = new JsonArray(),
    ["guilds"] = new JsonArray(new JsonObject
    {
        ["id"] = GuildId, ["name"] = "stand-in guild", ["owner_id"] = BotId,
        ["channels"] = new JsonArray(new JsonObject { ["id"] = ChannelId, ["name"] = "general", ["type"] = 0 }),
        ["roles"] = new JsonArray(),
        ["threads"] = new JsonArray(), ["members"] = new JsonArray(), ["presences"] = new JsonArray(),
        ["voice_states"] = new JsonArray(), ["guild_scheduled_events"] = new JsonArray(),
    }),
};

app.Map("/gateway", async context =>
{
    bot = await context.WebSockets.AcceptWebSocketAsync();
    await Send(10, new JsonObject { ["heartbeat_interval"] = 41250 });
    var buffer = new byte[1 << 16];
    while (bot.State == WebSocketState.Open)
    {
        using var frame = new MemoryStream();
        WebSocketReceiveResult result;
        do
        {
            result = await bot.ReceiveAsync(buffer, context.RequestAborted);
            frame.Write(buffer, 0, result.Count);
        } while (!result.EndOfMessage);
        if (result.MessageType == WebSocketMessageType.Close) break;

        var payload = JsonNode.Parse(frame.ToArray())!;
        switch ((int)payload["op"]!)
        {
            case 1:
                await Send(11, new JsonObject());
                break;
            case 2:
                // Any token and any intents are accepted, unlike Discord, which closes the
                // connection on an invalid token.
                Record("identify", new JsonObject { ["token"] = payload["d"]!["token"]!.DeepClone(), ["intents"] = payload["d"]!["intents"]!.DeepClone() });
                await Send(0, Ready(), "READY");
                break;
        }
    }
});

// No Authorization header is checked, unlike Discord, which answers 401 without a valid one.
app.MapPost("/api/v10/{**path}", async (HttpRequest request, string path) =>
{
    var body = request.ContentLength > 0 ? await JsonNode.ParseAsync(request.Body) : null;
    Record($"{request.Method} /api/v10/{path}", body);
    var parts = path.Split('/');
    if (parts[0] == "interactions") return Results.NoContent();
    if (parts[0] == "applications")
    {
        var answer = body!.DeepClone().AsObject();
        answer["id"] = Snowflake();
        answer["application_id"] = AppId;
        answer["version"] = Snowflake();
        if (parts[2] == "guilds") answer["guild_id"] = parts[3];
        return Results.Text(answer.ToJsonString(), "application/json");
    }
    var message = Message(parts[0] == "channels" ? parts[1] : ChannelId, (string?)body?["content"] ?? "", User(BotId, true));
    return Results.Text(message.ToJsonString(), "application/json");
});

app.MapPost("/control/command", async (HttpRequest request) =>
{
    var push = (await JsonNode.ParseAsync(request.Body))!;
    var dm = (bool?)push["dm"] ?? false;
    var user = User((string?)push["user_id"] ?? "600");
    var interaction = new JsonObject
    {
        ["id"] = Snowflake(), ["application_id"] = AppId, ["type"] = 2, ["token"] = Guid.NewGuid().ToString("N"), ["version"] = 1,
        ["channel_id"] = dm ? DmChannelId : ChannelId, ["entitlements"] = new JsonArray(),
        ["data"] = new JsonObject { ["id"] = Snowflake(), ["name"] = push["name"]!.DeepClone(), ["type"] = 1, ["options"] = push["options"]?.DeepClone() ?? new JsonArray() },
    };
    if (dm) interaction["user"] = user;
    else
    {
        interaction["guild_id"] = GuildId;
        interaction["member"] = new JsonObject { ["user"] = user, ["roles"] = new JsonArray(), ["joined_at"] = DateTimeOffset.UtcNow.ToString("O") };
    }
    await Send(0, interaction, "INTERACTION_CREATE");
    return Results.Json(interaction);
});

app.MapPost("/control/message", async (HttpRequest request) =>
{
    var push = (await JsonNode.ParseAsync(request.Body))!;
    var dm = (bool?)push["dm"] ?? false;
    var message = Message(dm ? DmChannelId : ChannelId, (string?)push["content"] ?? "", User((string?)push["author_id"] ?? "600", (bool?)push["bot"] ?? false));
    if (!dm) message["guild_id"] = GuildId;
    await Send(0, message, "MESSAGE_CREATE");
    return Results.Json(message);
});

app.MapGet("/control/log", () =>
{
    lock (recorded) return Results.Text(new JsonArray(recorded.Select(r => (JsonNode)r.DeepClone()).ToArray()).ToJsonString(), "application/json");
});

app.Run();
