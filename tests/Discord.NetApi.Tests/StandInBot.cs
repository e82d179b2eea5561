using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json.Nodes;
using Dalvorio.Discord.Slash;
using Discord.Net.Rest;
using Discord.NetApi.Events;
using Discord.NetApi.Slash;
using Discord.WebSocket;

namespace Discord.NetApi.Tests;

/// <summary>
/// A real DiscordSocketClient and DiscordBotHost with the tests' handlers, logged in to the stand-in of
/// stubs/, which runs in this process on a free 127.0.0.1 port.
/// </summary>
public class StandInBot : IAsyncLifetime
{
    private readonly DiscordSocketClient _client;
    private readonly HttpClient _control;
    private readonly string _url;

    public StandInBot(ulong? commandGuildId)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        _url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();
        _control = new HttpClient { BaseAddress = new Uri(_url) };
        Options = new DiscordBotOptions { CommandGuildId = commandGuildId, Token = "MTAw.tests.a-token-long-enough-for-discord-net-to-take-it" };
        _client = new DiscordSocketClient(new DiscordSocketConfig
        {
            GatewayIntents = Options.Intents,
            GatewayHost = _url.Replace("http", "ws") + "/gateway",
            RestClientProvider = _ => DefaultRestClientProvider.Instance(_url + "/api/v10/"),
        });
        // The failing message handler comes first, so the message test checks that the recording
        // handler still runs after it throws.
        _ = new DiscordBotHost(_client, Options, [new ProbeCommand(this), new FailingCommand()], [new FailingHandler(), new RecordingHandler(this)]);
    }

    public DiscordBotOptions Options { get; }

    /// <summary>The slash command contexts the probe command was given, by their <c>text</c> option.</summary>
    public ConcurrentDictionary<string, ISlashCommandContext> Commands { get; } = new();

    /// <summary>The message contexts the recording handler was given, by their content.</summary>
    public ConcurrentDictionary<string, IMessageContext> Messages { get; } = new();

    public async Task InitializeAsync()
    {
        var entry = Assembly.Load("DiscordStandIn").EntryPoint!;
        _ = Task.Run(() => entry.Invoke(null, [new[] { "--urls", _url }]));
        // Until the server listens, requests fail with HttpRequestException, which becomes null
        // and another try.
        await Eventually(async () =>
        {
            try
            {
                return await _control.GetStringAsync("/control/log");
            }
            catch (HttpRequestException)
            {
                return null;
            }
        });
        var ready = new TaskCompletionSource();
        // Subscribed before login so READY cannot arrive unseen; the wait below throws
        // TimeoutException after 10 seconds.
        _client.Ready += () => Task.FromResult(ready.TrySetResult());
        await _client.LoginAsync(TokenType.Bot, Options.Token);
        await _client.StartAsync();
        await ready.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    public async Task DisposeAsync()
    {
        await _client.StopAsync();
        await _client.DisposeAsync();
    }

    /// <summary>Pushes a gateway event through the stand-in's control API and returns what it sent.</summary>
    public async Task<JsonNode> Push(string what, object body)
        => (await (await _control.PostAsJsonAsync($"/control/{what}", body)).Content.ReadFromJsonAsync<JsonNode>())!;

    /// <summary>Waits for the stand-in to record a call whose name contains <paramref name="call"/>.</summary>
    public Task<JsonNode> Recorded(string call, Func<JsonNode, bool>? body = null) => Eventually(async () =>
        (await _control.GetFromJsonAsync<JsonArray>("/control/log"))!
            .FirstOrDefault(r => ((string)r!["call"]!).Contains(call) && (body is null || body(r["body"]!)))?["body"]);

    /// <summary>
    /// Polls every 50 ms and treats null as not yet, so a probe that finds its value on the fourth
    /// try returns after about 150 ms plus the probes' own time.
    /// </summary>
    public static async Task<T> Eventually<T>(Func<Task<T?>> probe)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; await Task.Delay(50))
        {
            if (await probe() is { } found)
            {
                return found;
            }
        }
        throw new TimeoutException("Nothing arrived in 10 s.");
    }

    private sealed class ProbeCommand(StandInBot bot) : ISlashCommandHandler
    {
        public SlashCommandDefinition Definition { get; } = new("probe", "Reports what it was given.",
        [
            new SlashCommandOptionDefinition("text", "Some text.", ApplicationCommandOptionType.String, IsRequired: true),
            new SlashCommandOptionDefinition("count", "A number.", ApplicationCommandOptionType.Integer),
        ]);

        public async Task HandleAsync(ISlashCommandContext ctx, CancellationToken ct = default)
        {
            // Keyed by the text option, which each test makes unique, because the tests share one
            // bot.
            bot.Commands[ctx.GetOption<string>("text")!] = ctx;
            await ctx.RespondAsync("said " + ctx.GetOption<string>("text"));
            // The follow-up comes after the response, since Discord only takes follow-ups once the
            // interaction has been answered.
            await ctx.FollowupAsync("only for you", ephemeral: true);
        }
    }

    private sealed class FailingCommand : ISlashCommandHandler
    {
        public SlashCommandDefinition Definition { get; } = new("fail", "Throws.", []);

        /// <summary>
        /// Throws from the call itself rather than returning a faulted task.
        /// </summary>
        public Task HandleAsync(ISlashCommandContext ctx, CancellationToken ct = default) => throw new InvalidOperationException();
    }

    private sealed class FailingHandler : IMessageHandler
    {
        public Task HandleAsync(IMessageContext ctx, CancellationToken ct = default) => throw new InvalidOperationException();
    }

    private sealed class RecordingHandler(StandInBot bot) : IMessageHandler
    {
        public Task HandleAsync(IMessageContext ctx, CancellationToken ct = default)
        {
            bot.Messages[ctx.Message.Content] = ctx;
            return ctx.ReplyAsync("seen " + ctx.Message.Content);
        }
    }
}

/// <summary>The bot shared by the tests whose commands are registered in the stand-in's guild.</summary>
public sealed class GuildBot() : StandInBot(300);
