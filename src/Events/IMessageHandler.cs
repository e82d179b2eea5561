namespace Discord.NetApi.Events;

/// <summary>
/// Handles incoming messages from the gateway. Implementations are dispatched by
/// <see cref="DiscordBotHost"/> on <see cref="Discord.WebSocket.BaseSocketClient.MessageReceived"/>.
/// </summary>
public interface IMessageHandler
{
    Task HandleAsync(IMessageContext ctx, CancellationToken ct = default);
}
