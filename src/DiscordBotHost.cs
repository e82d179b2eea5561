/*
 * Connects a DiscordSocketClient to slash command and message handlers. When the client reports
 * Ready, each handler's definition is registered either in one guild or globally, depending on the
 * options. Each slash command is matched to its handler by name, and each message goes to every
 * message handler. Handlers run on the thread pool, so the gateway events return at once, and
 * handler failures are swallowed or reported to the user.
 */
using Dalvorio.Discord.Slash;
using Discord;
using Discord.NetApi.Events;
using Discord.NetApi.Slash;
using Discord.WebSocket;

namespace Discord.NetApi;

/// <summary>
/// Connects a <see cref="DiscordSocketClient"/> to the bot's slash command handlers and
/// registers the resulting slash commands on Discord.
/// </summary>
public sealed class DiscordBotHost
{
    private readonly DiscordSocketClient _client;
    private readonly DiscordBotOptions _options;
    private readonly IReadOnlyDictionary<string, ISlashCommandHandler> _slashHandlers;
    private readonly IReadOnlyList<IMessageHandler> _messageHandlers;

    public DiscordBotHost(
        DiscordSocketClient client,
        DiscordBotOptions options,
        IEnumerable<ISlashCommandHandler>? slashHandlers = null,
        IEnumerable<IMessageHandler>? messageHandlers = null)
    {
        _client = client;
        _options = options;
        // Names are compared ignoring case, so two handlers whose names are equal or differ only
        // by case make ToDictionary throw and construction fail.
        _slashHandlers = (slashHandlers ?? Array.Empty<ISlashCommandHandler>())
            .ToDictionary(h => h.Definition.Name, StringComparer.OrdinalIgnoreCase);
        _messageHandlers = (messageHandlers ?? Array.Empty<IMessageHandler>()).ToList();

        _client.Ready += OnReady;
        _client.SlashCommandExecuted += OnSlashCommandExecuted;

        if (_messageHandlers.Count > 0)
        {
            _client.MessageReceived += OnMessageReceived;
        }
    }

    /// <summary>
    /// Each command is registered in its own try block, so one rejected definition does not stop
    /// the commands after it from being registered.
    /// </summary>
    private async Task OnReady()
    {
        var rest = _client.Rest;
        var guildId = _options.CommandGuildId;

        foreach (var handler in _slashHandlers.Values)
        {
            var def = handler.Definition;
            var builder = new SlashCommandBuilder()
                .WithName(def.Name)
                .WithDescription(def.Description);

            foreach (var opt in def.Options)
            {
                builder.AddOption(
                    opt.Name,
                    opt.Type,
                    opt.Description,
                    isRequired: opt.IsRequired);
            }

            try
            {
                if (guildId.HasValue)
                {
                    _ = await rest.CreateGuildCommand(builder.Build(), guildId.Value);
                }
                else
                {
                    _ = await rest.CreateGlobalCommand(builder.Build());
                }
            }
            catch
            {
                // Best-effort registration; host continues without surfacing errors out.
            }
        }
    }

    private Task OnSlashCommandExecuted(SocketSlashCommand command)
    {
        if (!_slashHandlers.TryGetValue(command.Data.Name, out var handler))
        {
            return command.RespondAsync("Unknown command.");
        }

        var ctx = new DiscordNetSlashCommandContext(command);

        // The handler runs on the thread pool and a completed task is returned at once, so a slow
        // handler does not hold up gateway dispatch; its exceptions are caught inside this task.
        _ = Task.Run(async () =>
        {
            try
            {
                await handler.HandleAsync(ctx);
            }
            catch
            {
                try
                {
                    const string error = "An internal error occurred while processing this command.";
                    // Once the interaction has a response, a second initial response is not
                    // accepted, so the error is sent as a followup; otherwise it becomes the
                    // initial response.
                    await (command.HasResponded ? ctx.FollowupAsync(error, ephemeral: true) : ctx.RespondAsync(error, ephemeral: true));
                }
                catch
                {
                    // ignored — interaction may already be completed
                }
            }
        });

        return Task.CompletedTask;
    }

    private Task OnMessageReceived(SocketMessage message)
    {
        if (_messageHandlers.Count == 0)
        {
            return Task.CompletedTask;
        }

        // All handlers share one context, and each is started on its own task, so they run
        // concurrently and one throwing handler does not affect the others.
        var ctx = new DiscordNetMessageContext(message);

        foreach (var handler in _messageHandlers)
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    await handler.HandleAsync(ctx);
                }
                catch
                {
                    // ignored — a failing handler should not crash the gateway dispatcher
                }
            });
        }

        return Task.CompletedTask;
    }
}
