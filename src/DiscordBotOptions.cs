namespace Discord.NetApi;

public sealed class DiscordBotOptions
{
    /// <summary>
    /// If set, slash commands are registered in this guild.
    /// Otherwise they're registered globally.
    /// </summary>
    public ulong? CommandGuildId { get; init; }

    public string Token { get; init; } = string.Empty;

    public GatewayIntents Intents { get; init; } = GatewayIntents.AllUnprivileged
        | GatewayIntents.GuildMembers
        | GatewayIntents.MessageContent;
}
