/*
 * Checks how the client handles chat commands: the .help listing and per-command help,
 * abbreviations, a changed command prefix, argument splitting with quotes, and colour parsing and
 * tinting. Most tests send a line through HeadlessRun.Chat and look at the answer text or at the
 * flag it returns for whether the line was taken as a command. Tests that change shared command
 * settings put them back in finally.
 */
using IxbeLia.Core;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class CommandTests
    {
        /// <summary>.help typed at the menu lists every section; a command nobody knows is answered and not sent.</summary>
        [Fact]
        public void HelpListsTheSectionsAndAWrongCommandIsAnswered()
        {
            // Output is expected to already hold the answers to .help and .nosuchcommand, so no
            // command is sent here.
            string chat = HeadlessRun.Output;
            // Each section must appear as its number, a period and its title, for example "1. "
            // followed by the title.
            foreach (CommandSection section in CommandSection.All)
                Assert.Contains(section.Number + ". " + section.Title, chat);
            Assert.Contains("There is no command .nosuchcommand", chat);
            // The unknown command is not expected to appear as a line sent on with "> " in front
            // of it.
            Assert.DoesNotContain("> .nosuchcommand", chat);
        }

        [Fact]
        public void HelpExplainsOneCommand()
        {
            HeadlessRun.Output.ToString();
            Assert.Contains("Gives you a buff.", HeadlessRun.Chat(".help .buff"));
            Assert.Contains("Plays a song or adds it to the queue.", HeadlessRun.Chat(".help .play"));
        }

        [Fact]
        public void AbbreviationsStandForTheirCommand()
        {
            HeadlessRun.Output.ToString();
            ChatCommands.CommandAbbreviations["hm"] = ".help music";
            try
            {
                // The abbreviation expands in place and keeps what follows it, so ".hm 2" answers
                // just like ".help music 2".
                Assert.Equal(HeadlessRun.Chat(".help music 2"), HeadlessRun.Chat(".hm 2"));
            }
            finally
            {
                ChatCommands.CommandAbbreviations.Remove("hm");
            }
        }

        [Fact]
        public void TheChosenPrefixMarksCommandsAndPlainChatGoesToTheGame()
        {
            HeadlessRun.Output.ToString();
            HeadlessRun.Chat(".prefix !");
            try
            {
                Assert.Equal('!', ChatCommands.CommandSpecifier);
                // The out flag tells whether the line was handled as a command; after the change
                // only "!" marks one and "." no longer does.
                HeadlessRun.Chat("!help", out bool command);
                HeadlessRun.Chat(".help", out bool dot);
                Assert.True(command);
                Assert.False(dot);
                // Another prefix change is answered with text starting "The prefix is one symbol".
                Assert.Contains("The prefix is one symbol", HeadlessRun.Chat("!prefix /"));
            }
            finally
            {
                // The prefix is set straight back to '.', and the checks after finally run with
                // that default.
                ChatCommands.CommandSpecifier = '.';
            }
            HeadlessRun.Chat("hello", out bool hello);
            // With '.' as the prefix, "..." is still not taken as a command.
            HeadlessRun.Chat("...", out bool dots);
            Assert.False(hello);
            Assert.False(dots);
        }

        [Fact]
        public void ArgumentsKeepQuotedWordsTogether()
        {
            // Runs of spaces don't make empty entries, a quoted phrase stays one argument, and a
            // pair of empty quotes gives an empty string.
            Assert.Equal(new[] { "i", "Iron Pickaxe", "5", "" }, ChatCommands.SplitArguments("i  \"Iron Pickaxe\" 5 \"\""));
        }

        [Fact]
        public void ColorsAreReadAsPeopleTypeThem()
        {
            // A colour name is looked up in NamedColors.All, and "Red" is expected to be its first
            // entry.
            Assert.True(ClientChat.TryParseColor("Red", out var red));
            Assert.Equal(NamedColors.All[0].Color, red);
            Assert.True(ClientChat.TryParseColor("#FF6600", out var hex));
            Assert.Equal(new Microsoft.Xna.Framework.Color(255, 102, 0), hex);
            // Spaces around the commas are allowed; a value over 255, as in "300,0,0", is refused.
            Assert.True(ClientChat.TryParseColor("1, 2 ,3", out var numbers));
            Assert.Equal(new Microsoft.Xna.Framework.Color(1, 2, 3), numbers);
            Assert.False(ClientChat.TryParseColor("300,0,0", out _));
            Assert.False(ClientChat.TryParseColor("nocolor", out _));
            // Tint writes the colour as six hex digits in a chat colour tag, so (1, 2, 3) becomes
            // 010203.
            Assert.Equal("[c/010203:hi]", ClientChat.Tint("hi", numbers));
        }
    }
}
