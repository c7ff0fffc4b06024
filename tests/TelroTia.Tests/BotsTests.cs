/*
 * Tests the bot switch and the bot size presets against the local config under the temporary root.
 * The areas covered are turning bots off and on, reading the current size back, migrating retired
 * Playerbot.World keys, choosing a size for the PC's memory, adopting a size set in a later file,
 * and the AI bot block replacing the old chat block. Each test seeds lines through Conf and checks
 * the lines each writer leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelroTia;
using Xunit;

namespace TelroTia.Tests
{
    public class BotsTests : ConfRoot
    {
        [Fact]
        public void SwitchOffTwiceThenOnBringsTheUsersOwnLinesBack()
        {
            // Playerbot.Enable is set to 0 in place. The user's own AuctionHouseBot value is kept
            // inside an OffMark comment above its new 0 line, so switching on can restore it.
            Conf(Path.GetFileName(Local), "[worldserver]", "Playerbot.Enable = 1", "AuctionHouseBot.Seller.Enabled = 1", "Other = 5");
            List<string> off;
            BotSwitch.Write(root, false, out off);
            // A second switch-off must not wrap the already saved line again, so the marker and
            // the 0 line still appear once, in the same places.
            BotSwitch.Write(root, false, out off);
            Assert.False(BotSwitch.IsOn(root));
            string[] lines = Lines(Local);
            Assert.Equal("Playerbot.Enable = 0", lines[1]);
            Assert.Equal(BotSwitch.OffMark + " | yours before: AuctionHouseBot.Seller.Enabled = 1", lines[2]);
            Assert.Equal("AuctionHouseBot.Seller.Enabled = 0", lines[3]);

            // Switching on removes every OffMark line and brings back the user's value 1 alongside
            // Playerbot.Enable = 1.
            BotSwitch.Write(root, true, out off);
            Assert.True(BotSwitch.IsOn(root));
            lines = Lines(Local);
            Assert.DoesNotContain(lines, l => l.StartsWith(BotSwitch.OffMark));
            Assert.Contains("AuctionHouseBot.Seller.Enabled = 1", lines);
            Assert.Contains("Playerbot.Enable = 1", lines);
        }

        [Fact]
        public void CurrentMatchesTheWrittenSize()
        {
            string[] numbers;
            string later;
            // With no bot lines at all, Current returns -2.
            Assert.Equal(-2, BotCount.Current(root, out numbers, out later));
            List<string> off;
            // Presets are read back by index; writing 2, then Off, then 1 each reads back as
            // written.
            BotCount.Write(root, 2, out off);
            Assert.Equal(2, BotCount.Current(root, out numbers, out later));
            BotCount.Write(root, BotCount.Off, out off);
            Assert.Equal(BotCount.Off, BotCount.Current(root, out numbers, out later));
            BotCount.Write(root, 1, out off);
            // Spaces around the dash in 30-45 still match preset 1, but 260 instead of 250 matches
            // no preset. That gives -1, with numbers[1] carrying the odd value.
            File.WriteAllText(Local, File.ReadAllText(Local).Replace("30-45", "30 - 45"));
            Assert.Equal(1, BotCount.Current(root, out numbers, out later));
            File.WriteAllText(Local, File.ReadAllText(Local).Replace("= 250", "= 260"));
            Assert.Equal(-1, BotCount.Current(root, out numbers, out later));
            Assert.Equal("260", numbers[1]);
        }

        [Fact]
        public void MigrateOldReplacesTheRetiredKeysWithTheNearestSize()
        {
            // Seeds the old Playerbot.World keys under their old header, with MaxBots at 250.
            Conf(Path.GetFileName(Local), "[worldserver]", "Mine = 1", "# Bot numbers: normal",
                "Playerbot.World.MaxBots = 250", "Playerbot.World.BotsPerPlayer = 150", "Playerbot.World.CityBots = 120",
                "Playerbot.World.ZoneBots = 32", "Playerbot.World.PoolMax = 700", "Playerbot.World.RssBudgetMb = 6000");
            // MigrateOld picks preset 1, Normal, writes its block after the user's own line and
            // drops the old keys and header. A second run finds nothing and returns -1.
            Assert.Equal(1, BotCount.MigrateOld(root));
            string[] lines = Lines(Local);
            Assert.Equal(new[] { "[worldserver]", "Mine = 1" }, new[] { lines[0], lines[1] });
            Assert.StartsWith("# Bots (Normal)", lines[2]);
            Assert.Equal("Bots.ActiveCap = 250", lines[4]);
            Assert.DoesNotContain(lines, l => l.Contains("Playerbot.World") || l.StartsWith("# Bot numbers"));
            Assert.Equal(-1, BotCount.MigrateOld(root));

            // A lone MaxBots of 400 is nearest to preset 2.
            Conf(Path.GetFileName(Local), "[worldserver]", "Playerbot.World.MaxBots = 400");
            Assert.Equal(2, BotCount.MigrateOld(root));
        }

        [Fact]
        public void ALowMemoryPcGetsLowAndAWarningForMore()
        {
            // With an empty section and a memory figure of 8, TooMany already warns about the
            // default size, reported under the key "default".
            Conf(Path.GetFileName(Local), "[worldserver]");
            string key;
            Assert.NotNull(BotCount.TooMany(root, 8, out key));
            Assert.Equal("default", key);
            // PickForPc changes nothing for 32 and writes a smaller size for 8 only once,
            // returning false on the repeat. After that the size no longer counts as too many.
            Assert.False(BotCount.PickForPc(root, 32));
            Assert.True(BotCount.PickForPc(root, 8));
            Assert.False(BotCount.PickForPc(root, 8));
            Assert.Null(BotCount.TooMany(root, 8, out key));

            List<string> off;
            // Writing Normal by hand brings the warning back, and switching bots off silences it.
            BotCount.Write(root, 1, out off);
            Assert.NotNull(BotCount.TooMany(root, 8, out key));
            Assert.Equal("Normal", key);
            BotSwitch.Write(root, false, out off);
            Assert.Null(BotCount.TooMany(root, 8, out key));
        }

        [Fact]
        public void AdoptTakesASizeSetLaterIntoTheLaunchersBlock()
        {
            Conf(Path.GetFileName(Local), "[worldserver]");
            // A later file sets all four Bots values of the Normal preset.
            string later = Conf("zz-zz.conf", "[worldserver]", "Bots.Reserve = 1500", "Bots.ActiveCap = 250", "Bots.PerZone = 30-45", "Bots.InCity = 80");
            // Adopt moves those values into the launcher's block in the local file and returns the
            // file it took them from. Current then finds Normal with no later file overriding it,
            // and a second Adopt finds nothing.
            Assert.Equal(new[] { "zz-zz.conf" }, BotCount.Adopt(root));
            Assert.Contains(Lines(Local), l => l.StartsWith("# Bots (Normal)"));
            string[] numbers;
            string where;
            Assert.Equal(1, BotCount.Current(root, out numbers, out where));
            Assert.Null(where);
            Assert.Empty(BotCount.Adopt(root));
        }

        [Fact]
        public void AiBotsReplaceTheOldBotChatBlock()
        {
            // Writes the old bot chat block, which OldChatOn still recognises along with its
            // model.
            BotChat.Write(root, true, "llama3.2:1b");
            string model;
            Assert.True(AiBots.OldChatOn(root, out model));
            Assert.Equal("llama3.2:1b", model);

            // WriteRealm with AI bots on replaces that block, so no old chat header remains. An
            // empty AiChoice then turns both readers off.
            AiBots.WriteRealm(root, new AiChoice { On = true, Model = "llama3.1:8b" });
            Assert.True(AiBots.RealmOn(root, out model));
            Assert.Equal("llama3.1:8b", model);
            Assert.DoesNotContain(Lines(Local), l => l.StartsWith("# Bot chat"));
            AiBots.WriteRealm(root, new AiChoice());
            Assert.False(AiBots.RealmOn(root, out model));
            Assert.False(AiBots.OldChatOn(root, out model));
        }

        [Fact]
        public void SuggestTakesTheBiggestModelTheCardHolds()
        {
            // The models file holds one valid tier line and one that cannot be parsed, which Tiers
            // is expected to skip.
            Directory.CreateDirectory(Path.GetDirectoryName(AiBots.ModelsFile(root)));
            File.WriteAllLines(AiBots.ModelsFile(root), new[] { "high = qwen2.5:14b | 9.0 | 12 | 40", "bad line" });
            List<AiTier> tiers = AiBots.Tiers(root);
            // Tiers also has med and cpu though the file names only high. Suggest takes the
            // biggest tier the card holds: 12 gives high, 10 gives med, 0 falls to cpu.
            Assert.Equal("high", AiBots.Suggest(tiers, 12));
            Assert.Equal(16, AiBots.Find(tiers, "high").Workers);
            Assert.Equal("med", AiBots.Suggest(tiers, 10));
            Assert.Equal("cpu", AiBots.Suggest(tiers, 0));
        }
    }
}
