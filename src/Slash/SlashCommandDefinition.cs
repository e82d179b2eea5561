/*
 * Holds one slash command's name, description and option list as an immutable record. The
 * constructor stores the three values, and Deconstruct returns them in the same order, so a
 * definition can be built positionally and unpacked with a tuple pattern.
 */
using System.Collections.Generic;

namespace Discord.NetApi.Slash;

/// <summary>
/// Record equality compares Options with the list's own Equals, which for arrays and List&lt;T&gt;
/// is reference identity, so equal but separate option lists make two definitions unequal.
/// </summary>
public sealed record SlashCommandDefinition
{
    /// <summary>
    /// Gets the name of the slash-command to create(register).
    /// </summary>
    public string Name { get; init; }

    /// <summary>
    /// Gets the description of the slash-command to create (register).
    /// </summary>
    public string Description { get; init; }

    /// <summary>
    /// Gets the options that are registered with the command.
    /// </summary>
    public IReadOnlyList<SlashCommandOptionDefinition> Options { get; init; }

    /// <summary>
    /// Initializes a new instance of the <see cref="SlashCommandDefinition"/> class with the specified
    /// name, description, and options.
    /// </summary>
    /// <param name="Name">The name of the slash command.</param>
    /// <param name="Description">A description of the slash command.</param>
    /// <param name="Options">A read-only list of options for the slash command.</param>
    public SlashCommandDefinition(string Name, string Description, IReadOnlyList<SlashCommandOptionDefinition> Options)
    {
        // Values are stored unchecked, so null passes through, and the caller's list itself is
        // kept, so changes made through a mutable reference to it show in Options.
        this.Name = Name;
        this.Description = Description;
        this.Options = Options;
    }

    /// <summary>
    /// Deconstructs the definition into its name, description, and options.
    /// </summary>
    public void Deconstruct(out string Name, out string Description, out IReadOnlyList<SlashCommandOptionDefinition> Options)
    {
        // The out order matches the constructor, so var (name, description, options) = definition
        // unpacks it.
        Name = this.Name;
        Description = this.Description;
        Options = this.Options;
    }
}
