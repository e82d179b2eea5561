namespace Discord.NetApi.Tests;

public class DiscordBotHostTests(GuildBot bot) : IClassFixture<GuildBot>
{
    [Fact]
    public async Task RegistersEachCommandWithItsOptionsInTheGuildAfterIdentifyingWithTheOptions()
    {
        var probe = await bot.Recorded("POST /api/v10/applications/200/guilds/300/commands", b => (string?)b["name"] == "probe");
        await bot.Recorded("POST /api/v10/applications/200/guilds/300/commands", b => (string?)b["name"] == "fail");
        var identify = await bot.Recorded("identify");

        Assert.Equal("Reports what it was given.", (string?)probe["description"]);
        // Each option flattens to name, type, description and required; 3 and 4 are the string and
        // integer option types, and count, not marked required, is sent as false.
        Assert.Equal(["text", "3", "Some text.", "True", "count", "4", "A number.", "False"],
            probe["options"]!.AsArray().SelectMany(o => new[] { (string?)o!["name"], o["type"]!.ToString(), (string?)o["description"], ((bool)o["required"]!).ToString() }));
        Assert.Equal(bot.Options.Token, (string?)identify["token"]);
        Assert.Equal((int)(GatewayIntents.AllUnprivileged | GatewayIntents.GuildMembers | GatewayIntents.MessageContent), (int)identify["intents"]!);
    }

    [Fact]
    public async Task RegistersGloballyWithoutACommandGuild()
    {
        var global = new StandInBot(null);
        await global.InitializeAsync();
        try
        {
            await global.Recorded("POST /api/v10/applications/200/commands", b => (string?)b["name"] == "probe");
            await global.Recorded("POST /api/v10/applications/200/commands", b => (string?)b["name"] == "fail");
        }
        finally
        {
            await global.DisposeAsync();
        }
    }

    [Fact]
    public async Task RoutesAnInvocationInAnyLetterCaseWithItsValuesAndAnswers()
    {
        // The upper-case name still reaches the probe command, which is defined in lower case.
        var sent = await bot.Push("command", new { name = "PROBE", user_id = "601", options = new object[] { new { name = "text", type = 3, value = "in guild" }, new { name = "count", type = 4, value = 5 } } });
        var ctx = await StandInBot.Eventually(() => Task.FromResult(bot.Commands.GetValueOrDefault("in guild")));
        var token = (string)sent["token"]!;

        Assert.Equal(("PROBE", 601UL, 400UL, (ulong?)300), (ctx.CommandName, ctx.UserId, ctx.ChannelId, ctx.GuildId));
        // The integer option 5 reads as both long and int.
        Assert.Equal((5L, 5), (ctx.GetOption<long>("count"), ctx.GetOption<int>("count")));
        Assert.Null(ctx.GetOption<string>("absent"));
        var respond = await bot.Recorded($"/interactions/{sent["id"]}/{token}/callback");
        // Flags 0 is a plain answer; the follow-up goes through the application's webhook with 64,
        // Discord's ephemeral flag.
        Assert.Equal(("said in guild", 0), ((string?)respond["data"]!["content"], (int)respond["data"]!["flags"]!));
        var followup = await bot.Recorded($"/webhooks/200/{token}");
        Assert.Equal(("only for you", 64), ((string?)followup["content"], (int)followup["flags"]!));
    }

    [Fact]
    public async Task AnInvocationOutsideAGuildHasNoGuildId()
    {
        await bot.Push("command", new { name = "probe", dm = true, options = new[] { new { name = "text", type = 3, value = "in dm" } } });
        var ctx = await StandInBot.Eventually(() => Task.FromResult(bot.Commands.GetValueOrDefault("in dm")));

        Assert.Equal((500UL, (ulong?)null), (ctx.ChannelId, ctx.GuildId));
    }

    [Fact]
    public async Task AnswersAnUnknownCommand()
    {
        var sent = await bot.Push("command", new { name = "nobody" });

        // The trailing slash keeps the match on this interaction's id and off any longer id that
        // starts with the same digits.
        var respond = await bot.Recorded($"/interactions/{sent["id"]}/");
        Assert.Equal("Unknown command.", (string?)respond["data"]!["content"]);
    }

    [Fact]
    public async Task AFailingHandlerGetsTheEphemeralInternalError()
    {
        var sent = await bot.Push("command", new { name = "fail" });

        var respond = await bot.Recorded($"/interactions/{sent["id"]}/");
        Assert.Equal(("An internal error occurred while processing this command.", 64), ((string?)respond["data"]!["content"], (int)respond["data"]!["flags"]!));
    }

    [Theory]
    [InlineData(false, 400UL, 300UL)]
    [InlineData(true, 500UL, null)]
    public async Task EachMessageReachesEveryHandlerWhichRepliesInItsChannel(bool dm, ulong channelId, ulong? guildId)
    {
        var content = $"hello, dm: {dm}";
        // The first message handler throws, so the reply from the second shows that the throw does
        // not stop it; the DM case comes from a bot and still reaches the handlers.
        await bot.Push("message", new { content, author_id = "700", bot = dm, dm });
        var ctx = await StandInBot.Eventually(() => Task.FromResult(bot.Messages.GetValueOrDefault(content)));

        Assert.Equal((dm, 700UL, channelId, guildId), (ctx.IsFromBot, ctx.AuthorId, ctx.ChannelId, ctx.GuildId));
        await bot.Recorded($"POST /api/v10/channels/{channelId}/messages", b => (string?)b["content"] == "seen " + content);
    }
}
