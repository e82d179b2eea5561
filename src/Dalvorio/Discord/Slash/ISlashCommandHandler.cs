using Discord.NetApi.Slash;

namespace Dalvorio.Discord.Slash;

/// <summary>
/// A handler for a single slash command. Implementations declare their own command definition
/// and handle the actual invocation when Discord dispatches an interaction.
/// </summary>
public interface ISlashCommandHandler
{
    SlashCommandDefinition Definition { get; }

    Task HandleAsync(ISlashCommandContext ctx, CancellationToken ct = default);
}
