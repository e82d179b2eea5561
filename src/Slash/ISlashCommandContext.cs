namespace Discord.NetApi.Slash;

/// <summary>
/// Slash command invocation context passed to handlers. Intentionally thin —
/// handlers should not depend on the underlying Discord.NET socket type directly.
/// </summary>
public interface ISlashCommandContext
{
    string CommandName { get; }
    ulong UserId { get; }
    ulong ChannelId { get; }
    ulong? GuildId { get; }

    /// <summary>
    /// Returns the named option value, or <c>default</c> if it's not present.
    /// </summary>
    T? GetOption<T>(string name);

    Task RespondAsync(string content, bool ephemeral = false, CancellationToken ct = default);
    Task FollowupAsync(string content, bool ephemeral = false, CancellationToken ct = default);
}
