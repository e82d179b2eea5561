using System;

namespace Discord.NetApi.Slash;
/// <summary>
/// Represents the definition of a slash command option.
/// </summary>
/// <remarks>A <see cref="SlashCommandOptionDefinition"/> encapsulates the metadata required to define an option
/// for a slash command, including its name, description, type, and whether it is mandatory.</remarks>
/// <param name="Name">The name of the option.</param>
/// <param name="Description">A brief description of the option.</param>
/// <param name="Type">The data type of the option.</param>
/// <param name="IsRequired">Indicates whether the option is required. <see langword="true"/> if the option is required; otherwise, <see
/// langword="false"/>. The default value is <see langword="false"/>.</param>
public sealed record SlashCommandOptionDefinition(string Name,
                                                  string Description,
                                                  ApplicationCommandOptionType Type,
                                                  bool IsRequired = false)
{
    /// <summary>
    /// Gets the name of the option.
    /// </summary>
    public string Name { get; init; } = Name;

    /// <summary>
    /// Gets the description associated with this instance.
    /// </summary>
    public string Description { get; init; } = Description;

    /// <summary>
    /// Gets the data type of the application command option.
    /// </summary>
    public ApplicationCommandOptionType Type { get; init; } = Type;

    /// <summary>
    /// Gets a value indicating whether the option is required.
    /// </summary>
    public bool IsRequired { get; init; } = IsRequired;
}
