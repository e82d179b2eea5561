/*
 * Adapts a gateway SocketMessage to IMessageContext by reading author, channel and guild straight
 * from it.
 */
using Discord.WebSocket;

namespace Discord.NetApi.Events;

internal sealed class DiscordNetMessageContext : IMessageContext
{
    private readonly SocketMessage _inner;

    public DiscordNetMessageContext(SocketMessage inner) => _inner = inner;

    public IMessage Message => _inner;
    public bool IsFromBot => _inner.Author.IsBot;
    public ulong AuthorId => _inner.Author.Id;
    public ulong ChannelId => _inner.Channel.Id;
    /// <summary>
    /// Null for direct messages and for any channel that is not a guild channel.
    /// </summary>
    public ulong? GuildId => (_inner.Channel as SocketGuildChannel)?.Guild.Id;

    public Task ReplyAsync(string content) => _inner.Channel.SendMessageAsync(content);
}
