namespace Discord.NetApi.Events;

/// <summary>
/// Per-message context handed to <see cref="IMessageHandler.HandleAsync"/> when the gateway dispatches
/// a MESSAGE_CREATE event. Intentionally thin — handlers should not depend on the
/// underlying Discord.NET socket type directly.
/// </summary>
public interface IMessageContext
{
    IMessage Message { get; }

    bool IsFromBot { get; }

    ulong AuthorId { get; }

    ulong ChannelId { get; }

    ulong? GuildId { get; }

    Task ReplyAsync(string content);
}
