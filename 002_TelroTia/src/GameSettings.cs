/*
 * Holds the game-rate sliders, the skill-up presets and the mail delay, each tied to the
 * world.conf names it writes, plus helpers that parse and format slider numbers. Each Num in Left
 * and Right is one slider whose single value goes to every one of its Keys. TryNumber checks typed
 * text against that slider's Min and the shared Max, and Fmt turns a value back into text. AllKeys
 * gathers every name listed here into one array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TelroTia
{
    // The realm's game rates, as the launcher writes them to world.conf.
    public static class GameSettings
    {
        /// <summary>
        /// Shared upper bound for every slider, checked by TryNumber whatever the slider's own Min
        /// is.
        /// </summary>
        public const float Max = 100f;
        public const string Mark = "# Game settings, set in the launcher (Server > Bots / settings > Game settings)";

        /// <summary>
        /// One slider: one value written to all of Keys, so "game.drops" sets the same rate on
        /// eight drop names at once.
        /// </summary>
        public sealed class Num
        {
            public string Label;        // translation key for the slider's name
            public string[] Keys;       // world.conf names the slider writes
            public float Default;
            public float Min;
            public Num(string label, float def, float min, params string[] keys) { Label = label; Default = def; Min = min; Keys = keys; }
        }

        // Left column and right column, in the dialog's own order.
        public static readonly Num[] Left = new[]
        {
            new Num("game.xp", 1f, 0f, "Rate.XP.Kill", "Rate.XP.Quest", "Rate.XP.Explore"),
            new Num("game.drops", 1f, 0f, "Rate.Drop.Item.Poor", "Rate.Drop.Item.Normal", "Rate.Drop.Item.Uncommon",
                    "Rate.Drop.Item.Rare", "Rate.Drop.Item.Epic", "Rate.Drop.Item.Legendary",
                    "Rate.Drop.Item.Artifact", "Rate.Drop.Item.Referenced"),
            new Num("game.gold", 1f, 0f, "Rate.Drop.Money"),
            new Num("game.rep", 1f, 0f, "Rate.Reputation.Gain"),
            new Num("game.honor", 1f, 0f, "Rate.Honor"),
            new Num("game.discovery", 1f, 0f, "Rate.Skill.Discovery"),
        };
        /// <summary>
        /// Auction time has Min 0.01, so TryNumber rejects 0 here while the other sliders accept
        /// it.
        /// </summary>
        public static readonly Num[] Right = new[]
        {
            new Num("game.mining", 1f, 0f, "Rate.Mining.Amount"),
            new Num("game.deposit", 1f, 0f, "Rate.Auction.Deposit"),
            new Num("game.cut", 1f, 0f, "Rate.Auction.Cut"),
            new Num("game.auctiontime", 1f, 0.01f, "Rate.Auction.Time"),
        };

        // Skill-up chance presets: one value per colour, in the order of SkillKeys.
        public static readonly string[] SkillKeys = new[] { "SkillChance.Orange", "SkillChance.Yellow", "SkillChance.Green", "SkillChance.Grey" };
        public static readonly string[] SkillNames = new[] { "game.skill.normal", "game.skill.easy", "game.skill.veryeasy" };
        /// <summary>
        /// Rows follow SkillNames by index and columns follow SkillKeys by position, so
        /// "game.skill.easy" gives Orange 100, Yellow 100, Green 75 and Grey 0.
        /// </summary>
        public static readonly string[][] SkillValues = new[]
        {
            new[] { "100", "75", "25", "0" },
            new[] { "100", "100", "75", "0" },
            new[] { "100", "100", "100", "25" },
        };
        // Mail delivery delay and its normal value.
        public const string MailKey = "MailDeliveryDelay";
        public const string MailNormal = "3600";

        /// <summary>
        /// Invariant culture with at most two decimals and trailing zeros dropped: 2f gives "2",
        /// 1.5f gives "1.5" and 0.333f gives "0.33".
        /// </summary>
        public static string Fmt(float v) { return v.ToString("0.##", CultureInfo.InvariantCulture); }

        /// <summary>
        /// A comma counts as the decimal point and null counts as empty, so " 2,5 " parses to 2.5
        /// and passes for min 0. v keeps the parsed number even when the range check fails, as with
        /// "150".
        /// </summary>
        public static bool TryNumber(string text, float min, out float v)
        {
            v = 0;
            string s = (text ?? "").Trim().Replace(',', '.');
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) return false;
            return v >= min && v <= Max;
        }

        /// <summary>
        /// Order is Left keys, Right keys, the four skill keys, then the mail key.
        /// </summary>
        public static string[] AllKeys()
        {
            List<string> all = new List<string>();
            foreach (Num n in Left) all.AddRange(n.Keys);
            foreach (Num n in Right) all.AddRange(n.Keys);
            all.AddRange(SkillKeys);
            all.Add(MailKey);
            return all.ToArray();
        }
    }
}
