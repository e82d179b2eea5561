/*
 * Checks that SlashCommandDefinition deconstructs into name, description and the very option array
 * it was built with, and that an option defaults to not required.
 */
using Discord.NetApi.Slash;

namespace Discord.NetApi.Tests;

public class SlashCommandDefinitionTests
{
    private static readonly SlashCommandOptionDefinition Text = new("text", "Some text.", ApplicationCommandOptionType.String);

    [Fact]
    public void BuiltPositionallyDeconstructsInTheSameOrderWithRecordEquality()
    {
        SlashCommandOptionDefinition[] options = [Text];
        var definition = new SlashCommandDefinition("echo", "Echoes.", options);

        var (name, description, list) = definition;

        Assert.Equal(("echo", "Echoes."), (name, description));
        Assert.Same(options, list);
        Assert.Equal(definition, new SlashCommandDefinition("echo", "Echoes.", options));
        // Equality compares the option array by reference, so a new array holding the same option
        // makes the definitions differ.
        Assert.NotEqual(definition, new SlashCommandDefinition("echo", "Echoes.", [Text]));
        Assert.False(Text.IsRequired);
    }
}
