/*
 * Adapts a SocketSlashCommand to ISlashCommandContext, reading ids from the interaction and
 * forwarding responses to it.
 */
using Discord.WebSocket;

namespace Discord.NetApi.Slash;

internal sealed class DiscordNetSlashCommandContext : ISlashCommandContext
{
    private readonly SocketSlashCommand _inner;

    public DiscordNetSlashCommandContext(SocketSlashCommand inner) => _inner = inner;

    public string CommandName => _inner.Data.Name;
    public ulong UserId => _inner.User.Id;
    public ulong ChannelId => _inner.Channel.Id;
    public ulong? GuildId => _inner.GuildId;

    public T? GetOption<T>(string name)
    {
        var option = _inner.Data.Options.FirstOrDefault(o => o.Name == name);
        if (option?.Value is null)
        {
            return default;
        }

        // A value already of type T is returned as is; otherwise it is converted to T's nullable
        // underlying type, so an integer option that arrives as long 5 with T = int? becomes int
        // 5.
        return option.Value is T value ? value : (T)Convert.ChangeType(option.Value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
    }

    public Task RespondAsync(string content, bool ephemeral = false, CancellationToken ct = default)
        => _inner.RespondAsync(content, ephemeral: ephemeral);

    public Task FollowupAsync(string content, bool ephemeral = false, CancellationToken ct = default)
        => _inner.FollowupAsync(content, ephemeral: ephemeral);
}
