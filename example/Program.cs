// The library's caller: builds the DiscordSocketClient from DiscordBotOptions, hands one slash command
// handler and one message handler to DiscordBotHost, logs in and runs until Ctrl+C. DISCORD_GATEWAY and
// DISCORD_API, when set, point the client at another server, such as the stand-in of stubs/.
using Dalvorio.Discord.Slash;
using Discord;
using Discord.Net.Rest;
using Discord.NetApi;
using Discord.NetApi.Events;
using Discord.NetApi.Slash;
using Discord.WebSocket;

var guildId = Environment.GetEnvironmentVariable("DISCORD_GUILD_ID");
var options = new DiscordBotOptions
{
    Token = Environment.GetEnvironmentVariable("DISCORD_TOKEN") ?? string.Empty,
    CommandGuildId = string.IsNullOrEmpty(guildId) ? null : ulong.Parse(guildId),
};

var config = new DiscordSocketConfig { GatewayIntents = options.Intents };
if (Environment.GetEnvironmentVariable("DISCORD_GATEWAY") is { Length: > 0 } gateway)
{
    config.GatewayHost = gateway;
}
if (Environment.GetEnvironmentVariable("DISCORD_API") is { Length: > 0 } api)
{
    config.RestClientProvider = _ => DefaultRestClientProvider.Instance(api);
}

var client = new DiscordSocketClient(config);
client.Log += message =>
{
    Console.WriteLine(message);
    return Task.CompletedTask;
};
_ = new DiscordBotHost(client, options, [new EchoCommand()], [new PingHandler()]);

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};

await client.LoginAsync(TokenType.Bot, options.Token);
await client.StartAsync();
await stopped.Task;
await client.StopAsync();

/// <summary>
/// The <c>echo</c> command: answers with its required <c>text</c> option.
/// </summary>
internal sealed class EchoCommand : ISlashCommandHandler
{
    public SlashCommandDefinition Definition { get; } = new("echo", "Answers with the given text.",
        [new SlashCommandOptionDefinition("text", "The text to echo.", ApplicationCommandOptionType.String, IsRequired: true)]);

    public Task HandleAsync(ISlashCommandContext ctx, CancellationToken ct = default)
        => ctx.RespondAsync(ctx.GetOption<string>("text") ?? string.Empty, ct: ct);
}

/// <summary>
/// Answers <c>!ping</c> from a person (not a bot) with <c>pong</c>.
/// </summary>
internal sealed class PingHandler : IMessageHandler
{
    public Task HandleAsync(IMessageContext ctx, CancellationToken ct = default)
        => !ctx.IsFromBot && ctx.Message.Content == "!ping" ? ctx.ReplyAsync("pong") : Task.CompletedTask;
}
