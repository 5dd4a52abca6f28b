/*
 * Static helpers that share one game reference, one random generator and one list of loaded
 * tables, so AssignGame has to run before anything that reaches theGame, and SeedWorldGenerator
 * makes every later RandomInt and dice roll repeatable. Dice strings are read by a small
 * recursive-descent parser that both def-value parsing and loot code call. Loot generation
 * resolves table names against allTables and follows table results down to a treasure table or an
 * item archetype. The direction helpers all treat CompassDirection values 0 to 7 as north and then
 * clockwise, so their casts and lookup arrays depend on that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;

namespace DungeonMans
{
    /// <summary>
    /// Game-wide helpers: the global game, random numbers and dice, def-value parsing, strings and
    /// colours, tables and loot, geometry and directions. Combat, movement and area queries are
    /// in dmUtilities.Combat.cs.
    /// </summary>
    public static partial class dmUtilities
    {
        /// <summary>
        /// Set by AssignGame; the log, dialog, spawning and loot helpers dereference it without a
        /// check, so they need it assigned first.
        /// </summary>
        public static dmGame theGame;

        /// <summary>
        /// In pixels, matching PIXELSPERTILE; Vec2TileRect uses it for rectangle size.
        /// </summary>
        public static int squareTileSize = 64;
        public static int halfTileSize = 32;
        public static int PIXELSPERTILE = 64;
        public static double PI_180 = Math.PI / 180.0;
        /// <summary>
        /// Newline used when building display text.
        /// </summary>
        public static string strNewLineChar = "\n";

        /// <summary>
        /// Saved and restored by GenerateItemFromMasterTable around the master roll, so an
        /// exception during that roll can't leave it set.
        /// </summary>
        public static bool bNoTableDiving;
        public static bool bVerboseDebug1;
        public static int iGlobalEnchantmentBonusPercent;
        public static int iVFXSystemCount;

        /// <summary>
        /// Searched in order by GetTableIfExists, so when two tables share a name, ignoring case,
        /// the first one wins.
        /// </summary>
        public static List<dmTable> allTables = new List<dmTable>();
        /// <summary>
        /// Read-only and shared, so adding to it throws instead of changing every holder's view.
        /// </summary>
        public static IList<dmItem> emptyInventoryList = new List<dmItem>().AsReadOnly();

        // Base stats by level (index = level - 1); champions never drop below the champion rows.
        public static int[] monster_dodgeAtLevel = { 30, 42, 54, 66, 78, 90, 102, 114, 126, 138, 150, 162, 174, 186, 198, 210, 222, 234, 246, 258 };
        /// <summary>
        /// Champion rows hold 13 levels and the monster dodge row holds 20, so anything indexing
        /// them by level - 1 must stay within each array's own length.
        /// </summary>
        public static int[] champion_armorAtLevel = { 2, 3, 4, 5, 6, 8, 9, 11, 12, 14, 16, 18, 20 };
        public static int[] champion_hitAtLevel = { 65, 72, 79, 86, 93, 100, 107, 114, 121, 128, 135, 142, 150 };
        public static int[] champion_maxHealthAtLevel = { 40, 60, 85, 110, 140, 175, 215, 260, 310, 365, 425, 490, 560 };
        public static int[] champion_dodgeAtLevel = { 45, 60, 75, 90, 105, 120, 135, 150, 165, 180, 195, 210, 225 };

        /// <summary>
        /// Predicates for List.RemoveAll that drop entries flagged bRemove.
        /// </summary>
        public static Predicate<dmCreature> RemoveExpiredCreatures = c => c.bRemove;
        public static Predicate<dmActor> RemoveExpiredActors = a => a.bRemove;
        public static Predicate<dmObject> RemoveExpiredObjects = o => o.bRemove;
        public static Predicate<dmUpdateActor> RemoveExpiredUpdateActors = a => a.bRemove;

        /// <summary>
        /// Sorts nearest to the hero first by flat tile distance; with no game or hero every pair
        /// compares equal, so List.Sort leaves the order unspecified.
        /// </summary>
        public static IComparer<dmActor> SortByFlatDistanceFromPlayer = Comparer<dmActor>.Create((a, b) =>
        {
            if (theGame == null || theGame.dungeonMans == null) return 0;
            LocValue hero = theGame.dungeonMans.Location;
            return a.Location.FlatTileDistanceFrom(hero).CompareTo(b.Location.FlatTileDistanceFrom(hero));
        });

        public static IComparer<dmObject> SortMasteriesByProgression = Comparer<dmObject>.Create((a, b) =>
        {
            // A non-mastery counts as -1 points, so it sorts after every mastery, including
            // masteries with 0 points spent.
            int pa = a is dmMastery ? ((dmMastery)a).iPointsSpentByPlayer : -1;
            int pb = b is dmMastery ? ((dmMastery)b).iPointsSpentByPlayer : -1;
            // The arguments are reversed, so more points spent comes first; equal points fall back
            // to case-insensitive name order.
            if (pa != pb) return pb.CompareTo(pa);
            return CompareStringsAlphabetic(a.Name, b.Name);
        });

        /// <summary>
        /// false sorts before true, so non-elemental damage comes before elemental damage, bleed
        /// included.
        /// </summary>
        public static IComparer<dmDamageModifier> SortDamagesPhysicalFirst = Comparer<dmDamageModifier>.Create((a, b) =>
            IsElemental(a.damageTypeFlag).CompareTo(IsElemental(b.damageTypeFlag)));

        public static void AssignGame(dmGame game)
        {
            theGame = game;
        }

        #region Random numbers and dice

        /// <summary>
        /// One shared generator for all gameplay randomness; SeedWorldGenerator replaces it.
        /// </summary>
        private static Random rand = new Random();
        /// <summary>
        /// Counter fed to GetNextStaticRandom; each call advances it by one.
        /// </summary>
        private static int iStaticRandomIndex;

        /// <summary>
        /// Built from a fixed seed, so the 256 pairs of values in [0,1) are the same on every run
        /// and are not touched by SeedWorldGenerator.
        /// </summary>
        public static Vector2[] randTable1 = BuildRandTable(256);

        private static Vector2[] BuildRandTable(int n)
        {
            Random r = new Random(1234);
            Vector2[] table = new Vector2[n];
            for (int i = 0; i < n; i++)
            {
                table[i] = new Vector2((float)r.NextDouble(), (float)r.NextDouble());
            }
            return table;
        }

        public static void SeedWorldGenerator(int seed)
        {
            // Swapping in a seeded generator makes every later RandomInt, RandomDouble and dice
            // roll repeatable for the same seed and the same order of calls.
            rand = new Random(seed);
        }

        public static int RandomInt()
        {
            // Never negative, so the modulo picks elsewhere in the class give results from 0 to
            // n-1.
            return rand.Next();
        }

        public static double RandomDouble()
        {
            return rand.NextDouble();
        }

        /// <summary>
        /// The frame loop resets this each update, so whatever draws with GetNextStaticRandom picks
        /// the same values every frame (no flicker).
        /// </summary>
        public static void SetStaticRandomInt(int i)
        {
            iStaticRandomIndex = i;
        }

        public static int GetNextStaticRandom()
        {
            // Hashes the counter rather than drawing from rand, so the same starting index always
            // produces the same sequence and the shared generator is left alone.
            uint x = (uint)(iStaticRandomIndex++) * 2654435761u + 12345u;
            x ^= x >> 15;
            x *= 2246822519u;
            x ^= x >> 13;
            // Clearing the top bit keeps the result non-negative, so callers can take it modulo a
            // count.
            return (int)(x & 0x7fffffff);
        }

        public static DamageTypes RandomElement()
        {
            DamageTypes[] elements = { DamageTypes.DMG_FIRE, DamageTypes.DMG_ICE, DamageTypes.DMG_POISON, DamageTypes.DMG_STARLIGHT, DamageTypes.DMG_PURPLE };
            // Each of the five elements is equally likely.
            return elements[RandomInt() % elements.Length];
        }

        public static int RollDice(string s)
        {
            // A plain random roll with no weighting.
            return RollDice(s, WeightDamageRoll.none);
        }

        /// <summary>
        /// Evaluates a dice expression such as "2d6+1", "4+1d3", "3x3+4d4" or "5d8 + 20":
        /// NdS rolls, x/* and / before + and -, integer math.
        /// </summary>
        public static int RollDice(string s, WeightDamageRoll weight)
        {
            // Null or empty text rolls 0 rather than throwing.
            if (string.IsNullOrEmpty(s)) return 0;
            // Spaces and tabs are removed and the text is lower-cased, so "5d8 + 20" and "2D6X2"
            // parse the same as their compact lower-case forms.
            string expr = s.Replace(" ", "").Replace("\t", "").ToLowerInvariant();
            if (expr.Length == 0) return 0;
            int pos = 0;
            int result = ParseDiceSum(expr, ref pos, weight);
            // Any character the grammar doesn't consume is left over, so text such as "2d6q"
            // throws FormatException instead of silently rolling 2d6.
            if (pos < expr.Length)
            {
                throw new FormatException("Bad dice expression: " + s);
            }
            return result;
        }

        private static int ParseDiceSum(string e, ref int pos, WeightDamageRoll w)
        {
            // Sum level: left to right, so "10-2+3" gives 11. Traced with max_roll, "2d6+1" gives
            // 12 from the product level, then adds 1 for 13.
            int total = ParseDiceProduct(e, ref pos, w);
            while (pos < e.Length && (e[pos] == '+' || e[pos] == '-'))
            {
                char op = e[pos++];
                int v = ParseDiceProduct(e, ref pos, w);
                total = op == '+' ? total + v : total - v;
            }
            return total;
        }

        private static int ParseDiceProduct(string e, ref int pos, WeightDamageRoll w)
        {
            // Product level binds tighter than + and -: "3x3+4d4" with avg_roll gives 3*3 = 9,
            // then 4d4 averages (4*5)/2 = 10, for 19.
            int total = ParseDiceFactor(e, ref pos, w);
            while (pos < e.Length && (e[pos] == 'x' || e[pos] == '*' || e[pos] == '/'))
            {
                char op = e[pos++];
                int v = ParseDiceFactor(e, ref pos, w);
                // Division is integer and truncates; dividing by zero yields 0 instead of
                // throwing, so "7/0" gives 0.
                total = op == '/' ? (v == 0 ? 0 : total / v) : total * v;
            }
            return total;
        }

        private static int ParseDiceFactor(string e, ref int pos, WeightDamageRoll w)
        {
            // Unary signs nest through recursion, so "-1d4" negates the roll and "--3" gives 3.
            if (pos < e.Length && (e[pos] == '-' || e[pos] == '+'))
            {
                char sign = e[pos++];
                int v = ParseDiceFactor(e, ref pos, w);
                return sign == '-' ? -v : v;
            }
            // A parenthesised group restarts at the sum level; a missing closing bracket is
            // tolerated rather than raising an error.
            if (pos < e.Length && e[pos] == '(')
            {
                pos++;
                int inner = ParseDiceSum(e, ref pos, w);
                if (pos < e.Length && e[pos] == ')') pos++;
                return inner;
            }
            // Count defaults to 1 so "d6" reads as one die; sides default to 0, so "2d" with no
            // number after it throws.
            int count = ParseDiceNumber(e, ref pos, 1);
            if (pos < e.Length && e[pos] == 'd')
            {
                pos++;
                int sides = ParseDiceNumber(e, ref pos, 0);
                return RollDie(count, sides, w);
            }
            return count;
        }

        private static int ParseDiceNumber(string e, ref int pos, int defaultValue)
        {
            int start = pos;
            while (pos < e.Length && char.IsDigit(e[pos])) pos++;
            if (pos == start)
            {
                // Returns without moving pos, so the caller still sees the 'd' and goes on to read
                // the sides.
                if (pos < e.Length && e[pos] == 'd' && defaultValue == 1) return 1;
                throw new FormatException("Bad dice expression: " + e);
            }
            // Digits too many for an int make int.Parse throw OverflowException.
            return int.Parse(e.Substring(start, pos - start), CultureInfo.InvariantCulture);
        }

        private static int RollDie(int count, int sides, WeightDamageRoll w)
        {
            // A zero or negative count or side number, such as "2d0", contributes 0 rather than
            // failing.
            if (sides <= 0 || count <= 0) return 0;
            switch (w)
            {
                case WeightDamageRoll.max_roll: return count * sides;
                case WeightDamageRoll.min_roll: return count;
                // Integer average, so 1d6 gives 7/2 = 3 and 2d6 gives 7.
                case WeightDamageRoll.avg_roll: return (count * (sides + 1)) / 2;
            }
            int total = 0;
            for (int i = 0; i < count; i++)
            {
                // Each die is uniform from 1 to sides.
                total += RandomInt() % sides + 1;
            }
            return total;
        }

        public static void GetMinMaxFor(string s, out int min, out int max)
        {
            // Rolls the whole expression at both weightings instead of bounding it arithmetically,
            // so negative terms can invert the results: "10-1d4" gives min 9 and max 6, which the
            // swap below turns into 6..9.
            min = RollDice(s, WeightDamageRoll.min_roll);
            max = RollDice(s, WeightDamageRoll.max_roll);
            if (min > max)
            {
                int t = min; min = max; max = t;
            }
        }

        #endregion

        #region Def value parsing

        /// <summary>
        /// A plain integer, or a dice expression that is rolled; null or empty gives 0.
        /// </summary>
        public static int GetIntValue(string s)
        {
            if (string.IsNullOrEmpty(s)) return 0;
            string t = s.Trim();
            int i;
            // Integers are tried first, so "12" is exact; "3.7" fails that, parses as a float and
            // truncates to 3.
            if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out i)) return i;
            float f;
            if (float.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out f)) return (int)f;
            // Anything else goes to the dice parser, so "2d6" is rolled fresh on every call and
            // bad text throws FormatException.
            return RollDice(t);
        }

        /// <summary>
        /// Throws on anything that is not a number (dmParticleEffect falls back to dice on that).
        /// </summary>
        public static float GetFloatValue(string s)
        {
            string t = s.Trim();
            // Allows the C-style float suffix, so "0.5f" parses as 0.5.
            if (t.EndsWith("f") || t.EndsWith("F")) t = t.Substring(0, t.Length - 1);
            return float.Parse(t, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static bool ParseBoolean(string s)
        {
            if (s == null) return false;
            switch (s.Trim().ToLowerInvariant())
            {
                // Anything not listed, including "false", "0" and unknown words, reads as false.
                case "true": case "1": case "yes": case "y": case "on": return true;
            }
            return false;
        }

        public static ItemInformation GetItemInfoFromString(string s)
        {
            ItemInformation info;
            if (s != null && Enum.TryParse<ItemInformation>(s.Trim(), true, out info)) return info;
            // Retries with the II_ prefix, so a def can give the name with or without it, in any
            // case; a name matching neither gives 0.
            if (s != null && Enum.TryParse<ItemInformation>("II_" + s.Trim(), true, out info)) return info;
            return (ItemInformation)0;
        }

        public static string GetItemInfoStringFromEnum(ulong u)
        {
            List<string> names = new List<string>();
            foreach (ItemInformation v in Enum.GetValues(typeof(ItemInformation)))
            {
                ulong bit = (ulong)v;
                // Only single-bit members are considered, so combined or zero members never add a
                // name.
                if (bit != 0 && (bit & (bit - 1)) == 0 && (u & bit) == bit)
                {
                    string n = v.ToString();
                    int us = n.IndexOf('_');
                    // Drops everything up to the first underscore and turns the remaining
                    // underscores into spaces: a member named II_FOO_BAR would show as "FOO BAR".
                    names.Add((us >= 0 ? n.Substring(us + 1) : n).Replace('_', ' '));
                }
            }
            return string.Join(" or ", names.ToArray());
        }

        public static ClassFeatures GetClassAbilityFromString(string s)
        {
            ClassFeatures cf;
            // Unknown or null text gives 0 rather than throwing.
            if (s != null && Enum.TryParse<ClassFeatures>(s.Trim(), true, out cf)) return cf;
            return (ClassFeatures)0;
        }

        public static Color ConvertStringToColor(string s)
        {
            string t = s.Trim();
            if (t.Contains(","))
            {
                string[] p = t.Split(',');
                // Comma form is red, green, blue with an optional alpha that defaults to 255; each
                // part goes through GetIntValue, so dice expressions are accepted too.
                int a = p.Length > 3 ? GetIntValue(p[3]) : 255;
                return new Color(GetIntValue(p[0]), GetIntValue(p[1]), GetIntValue(p[2]), a);
            }
            // Otherwise the name is looked up among Color's static properties, ignoring case, so
            // "red" finds Color.Red; an unknown name falls back to white.
            PropertyInfo pi = typeof(Color).GetProperty(t, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (pi != null && pi.PropertyType == typeof(Color)) return (Color)pi.GetValue(null, null);
            return Color.White;
        }

        public static Color ParseColor(string s)
        {
            return ConvertStringToColor(s);
        }

        #endregion

        #region Strings

        public static string GetText(string key)
        {
            return Strings.Get(key);
        }

        public static void AddStringToLog(string s)
        {
            // Needs AssignGame to have run.
            theGame.AddStringToLog(s);
        }

        public static void SpawnDialogBox(dmDialogBox box)
        {
            theGame.SpawnDialog(box);
        }

        public static int CompareStringsAlphabetic(string a, string b)
        {
            // Null is treated as empty and the result is reduced to -1, 0 or 1, with culture-aware
            // comparison that ignores case.
            return Math.Sign(string.Compare(a ?? "", b ?? "", StringComparison.CurrentCultureIgnoreCase));
        }

        public static string Pluralize(string s, int n)
        {
            // Plural forms: "box" becomes "boxes", "fly" becomes "flies", "day" becomes "days"; a
            // count of 1 leaves the word unchanged.
            if (n == 1 || string.IsNullOrEmpty(s)) return s;
            if (s.EndsWith("s") || s.EndsWith("x") || s.EndsWith("ch") || s.EndsWith("sh")) return s + "es";
            if (s.EndsWith("y") && s.Length > 1 && "aeiou".IndexOf(s[s.Length - 2]) < 0) return s.Substring(0, s.Length - 1) + "ies";
            return s + "s";
        }

        public static string GetPositionNumStNdRdTh(int n)
        {
            // 11, 12 and 13 (and 111, 112 ...) always take "th"; otherwise the last digit chooses,
            // so 21 is "21st" and 102 is "102nd".
            int last2 = Math.Abs(n) % 100;
            string suffix = "th";
            if (last2 < 11 || last2 > 13)
            {
                switch (Math.Abs(n) % 10)
                {
                    case 1: suffix = "st"; break;
                    case 2: suffix = "nd"; break;
                    case 3: suffix = "rd"; break;
                }
            }
            return n.ToString() + suffix;
        }

        // 100 copper make a silver, 100 silver a gold, 100 gold a platinum.
        public static string ConvertIntToCoinString(int iCopper)
        {
            // Largest unit first with the remainder carried down: 1234567 copper gives "1
            // platinum, 23 gold, 45 silver, 67 copper", and units with a count of 0 are left out.
            string[] names = { "platinum", "gold", "silver", "copper" };
            int[] values = { 1000000, 10000, 100, 1 };
            List<string> parts = new List<string>();
            // Negative amounts count as zero and print "0 copper".
            int left = Math.Max(iCopper, 0);
            for (int i = 0; i < values.Length; i++)
            {
                int n = left / values[i];
                left -= n * values[i];
                if (n > 0) parts.Add(n + " " + names[i]);
            }
            if (parts.Count == 0) return "0 copper";
            return string.Join(", ", parts.ToArray());
        }

        public static string GetStatName(CharacterStat stat)
        {
            string[] names = { "Stremf", "Skills", "Science", "Foom" };
            int i = (int)stat;
            // A stat outside the four names falls back to its enum name.
            return (i >= 0 && i < names.Length) ? names[i] : stat.ToString();
        }

        public static string GetGenderDescription(CreatureGender gender)
        {
            string s = gender.ToString();
            // Upper-cases only the first letter of the enum name; the rest is kept as written.
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        /// <summary>
        /// Expands the pronoun markup [he], [his], [him] for the subject (the hero when none).
        /// </summary>
        public static string ConvertStringMarkupToWords(string s)
        {
            dmCreature subject = theGame != null ? theGame.dungeonMans : null;
            return ConvertStringMarkupToWords(s, subject);
        }

        public static string ConvertStringMarkupToWords(string s, dmCreature subject)
        {
            // Text without any '[' comes back unchanged without replacement work.
            if (s == null || s.IndexOf('[') < 0) return s;
            // The neutral forms are used for no subject and for any gender the switch doesn't
            // list.
            string he = "they", his = "their", him = "them";
            if (subject != null)
            {
                switch (subject.gender)
                {
                    case CreatureGender.male: he = "he"; his = "his"; him = "him"; break;
                    case CreatureGender.female: he = "she"; his = "her"; him = "her"; break;
                    case CreatureGender.creature: he = "it"; his = "its"; him = "it"; break;
                }
            }
            // Only these exact lower- and title-case tags are replaced; other capitalisations such
            // as "[HE]" are left in place.
            return s.Replace("[he]", he).Replace("[his]", his).Replace("[him]", him)
                    .Replace("[He]", Capitalize(he)).Replace("[His]", Capitalize(his)).Replace("[Him]", Capitalize(him));
        }

        private static string Capitalize(string s)
        {
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        public static string ReplaceVariablesInStringNumber(string s, int v1, int v2, int v3)
        {
            if (s == null) return "";
            // Each tag is replaced everywhere it appears; null text gives an empty string.
            return s.Replace("[var1]", v1.ToString()).Replace("[var2]", v2.ToString()).Replace("[var3]", v3.ToString());
        }

        private static bool IsElemental(DamageTypes t)
        {
            // Bleed and the random-element flag count as elemental here, so
            // SortDamagesPhysicalFirst puts them after physical damage.
            return (t & (DamageTypes.DMG_FIRE | DamageTypes.DMG_ICE | DamageTypes.DMG_STARLIGHT | DamageTypes.DMG_POISON |
                DamageTypes.DMG_PURPLE | DamageTypes.DMG_RANDOMELEMENT | DamageTypes.DMG_BLEED)) != 0;
        }

        /// <summary>
        /// Coloured damage phrase with "[s1]" where the amount goes, e.g. "^1[s1] fire damage^7".
        /// </summary>
        public static string GetDamageColorString(DamageTypes type, bool bWithDamageWord)
        {
            string code = "^7", word = "";
            // The first matching flag wins in this order, so a type carrying both fire and ice
            // shows as fire; melee and ranged keep the default code and only gain a word.
            if ((type & DamageTypes.DMG_FIRE) != 0) { code = "^1"; word = "fire"; }
            else if ((type & DamageTypes.DMG_ICE) != 0) { code = "^5"; word = "ice"; }
            else if ((type & DamageTypes.DMG_POISON) != 0) { code = "^2"; word = "poison"; }
            else if ((type & DamageTypes.DMG_STARLIGHT) != 0) { code = "^3"; word = "starlight"; }
            else if ((type & DamageTypes.DMG_PURPLE) != 0) { code = "^9"; word = "purple"; }
            else if ((type & DamageTypes.DMG_BLEED) != 0) { code = "^6"; word = "bleed"; }
            else if ((type & DamageTypes.DMG_RANDOMELEMENT) != 0) { code = "^o"; word = "elemental"; }
            else if ((type & DamageTypes.DMG_SPELL) != 0) { code = "^4"; word = "spell"; }
            else if ((type & DamageTypes.DMG_RANGED) != 0) { word = "ranged"; }
            else if ((type & DamageTypes.DMG_MELEE) != 0) { word = "melee"; }
            // The bare "[s1]" placeholder is filled in by the caller, as CreateDamageString does
            // with the amount.
            string s = code + "[s1]" + (word.Length > 0 ? " " + word : "");
            if (bWithDamageWord) s += " damage";
            return s + "^7";
        }

        public static string CreateDamageString(DamageData d)
        {
            return GetDamageColorString(d.typeOfDamage, true).Replace("[s1]", d.iAmountOfDamage.ToString());
        }

        /// <summary>
        /// Colours a name by threat: red far above the hero, grey far below.
        /// </summary>
        public static string ConvertStringToColoredThreatString(string s, int iLevelDifference)
        {
            string code;
            // Bands by level difference: 3 or more, 1 to 2, exactly 0, -1 to -2, and -3 or lower.
            if (iLevelDifference >= 3) code = "^1";
            else if (iLevelDifference >= 1) code = "^o";
            else if (iLevelDifference == 0) code = "^3";
            else if (iLevelDifference >= -2) code = "^2";
            else code = "^8";
            return code + s + "^7";
        }

        public static string GetConversationalDirectionString(LocValue from, LocValue to)
        {
            string[] names = { "north", "northeast", "east", "southeast", "south", "southwest", "west", "northwest" };
            // Same tile gives a fixed phrase; otherwise the array is indexed by direction, relying
            // on CompassDirection running north then clockwise.
            if (from == to) return "right around";
            return names[(int)GetDirectionFrom(from, to)];
        }

        #endregion

        #region Lists and sorting

        public static void AddAllItemsFrom<T>(this List<T> dest, List<T> source)
        {
            // A null source is ignored rather than throwing.
            if (source == null) return;
            dest.AddRange(source);
        }

        public static void AddAllUniqueItemsFrom<T>(this List<T> dest, List<T> source)
        {
            if (source == null) return;
            foreach (T t in source)
            {
                // Contains is linear, so this grows as the product of both list sizes; repeats
                // inside source are also skipped because dest grows as items are added.
                if (!dest.Contains(t)) dest.Add(t);
            }
        }

        // Script fields default to "", which counts as none.
        public static void AddIfNotNull<T>(this List<T> dest, T item)
        {
            // Null is never added; together with the empty-string check below this covers unset
            // script fields.
            if (item == null) return;
            string s = item as string;
            if (s != null && s.Length == 0) return;
            dest.Add(item);
        }

        public static int SortInventoryItems(dmInventoryListItemHolder a, dmInventoryListItemHolder b)
        {
            // Holders with no item sort last; two empty holders compare equal.
            if (a.myItem == null || b.myItem == null) return (a.myItem == null ? 1 : 0) - (b.myItem == null ? 1 : 0);
            // Arguments are reversed, so a higher iSortingScore comes first; equal scores fall
            // back to name order.
            int c = b.myItem.iSortingScore.CompareTo(a.myItem.iSortingScore);
            if (c != 0) return c;
            return CompareStringsAlphabetic(a.myItem.Name, b.myItem.Name);
        }

        public static int GetItemCategorySortScore(dmItem item)
        {
            // Tests run in order and the first match returns, so an item that matches several
            // types gets the earliest score.
            if (item is dmRangedWeapon) return 9000;
            if (item is dmWeapon) return 10000;
            if (item is dmShield) return 8000;
            if (item is dmHelm) return 7000;
            if (item is dmArmor) return 6000;
            if (item is dmGlove || item is dmBoots || item is dmPants || item is dmShoulders) return 5000;
            if (item is dmRing || item is dmTrinket) return 4000;
            if (item is dmEquippable) return 3000;
            if (item is dmConsumable) return 2000;
            return 1000;
        }

        public static int SortStairways(dmGateway a, dmGateway b)
        {
            int c = a.gatewayIdForLevel.CompareTo(b.gatewayIdForLevel);
            // Orders by gatewayIdForLevel, then by m_id to break ties.
            return c != 0 ? c : a.m_id.CompareTo(b.m_id);
        }

        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;
            try
            {
                // Opening for read-write with no sharing fails if anything else holds the file.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (FileNotFoundException)
            {
                // This handler must come before IOException because FileNotFoundException derives
                // from it; a missing file counts as not locked.
                return false;
            }
            catch (IOException)
            {
                // Any other IO failure is reported as locked; exceptions outside IOException still
                // reach the caller.
                return true;
            }
            finally
            {
                // Closes the probe handle in every case, so the check never holds the file itself.
                if (stream != null) stream.Close();
            }
            return false;
        }

        #endregion

        #region Directories

        public static string GetBaseDirectory()
        {
            string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // Ends with a separator, so callers can append names directly.
            return Path.Combine(docs, typeof(dmUtilities).Namespace.ToLowerInvariant()) + Path.DirectorySeparatorChar; // the game lower-cases whole save paths
        }

        public static string GetSaveDirectory(int iSlot)
        {
            // Builds the slot folder under the base directory, such as "save2" plus a separator,
            // and ends with a separator as well.
            return GetBaseDirectory() + "save" + iSlot.ToString() + Path.DirectorySeparatorChar;
        }

        #endregion

        #region Tables and loot

        public static dmTable GetTableIfExists(string name)
        {
            if (name == null) return null;
            // Name is trimmed and matched ignoring case.
            string n = name.Trim();
            foreach (dmTable t in allTables)
            {
                if (string.Equals(t.Name, n, StringComparison.OrdinalIgnoreCase)) return t;
            }
            return null;
        }

        private static dmTable GetTable(string name)
        {
            dmTable t = GetTableIfExists(name);
            // Unlike GetTableIfExists, a missing name throws here, so GetTableEntry fails loudly
            // where RollOnTable returns null.
            if (t == null) throw new Exception("No table named '" + name + "'");
            return t;
        }

        // A roll on a table that doesn't exist gives null (callers such as the rolltable command test for it).
        public static string RollOnTable(string name)
        {
            return RollOnTable(name, 0, null);
        }

        public static string RollOnTable(string name, int iBoost)
        {
            return RollOnTable(name, iBoost, null);
        }

        public static string RollOnTable(string name, int iBoost, string[] seedStrings)
        {
            dmTable t = GetTableIfExists(name);
            // iBoost and seedStrings are passed through to the table's own roll.
            return t == null ? null : t.RollOnTable(iBoost, seedStrings);
        }

        public static string GetTableEntry(string name, int iEntry)
        {
            return GetTableEntry(name, iEntry, null);
        }

        public static string GetTableEntry(string name, int iEntry, string[] seedStrings)
        {
            return GetTable(name).GetEntry(iEntry, seedStrings);
        }

        public static int GetNumberOfTableEntries(string name)
        {
            dmTable t = GetTableIfExists(name);
            // A missing table counts as having 0 entries.
            return t == null ? 0 : t.NumberOfEntries();
        }

        /// <summary>
        /// Rolls the master table for the rank; its result names a treasure table (or an item),
        /// which makes the item. With a drop tile the item lands there, tossed from tossFrom if set.
        /// </summary>
        public static dmItem GenerateItemFromMasterTable(string masterTable, int iRank)
        {
            return GenerateItemFromMasterTable(masterTable, iRank, null, null, null);
        }

        public static dmItem GenerateItemFromMasterTable(string masterTable, int iRank, WorldTile dropTile, dmActor owner, WorldTile tossFrom)
        {
            // An empty or unknown master table gives no item instead of throwing.
            if (string.IsNullOrEmpty(masterTable) || GetTableIfExists(masterTable) == null) return null;
            bool bOld = bNoTableDiving;
            // The previous value is kept in bOld and restored in finally, so nested or failing
            // calls leave the flag as it was.
            bNoTableDiving = true;
            string result;
            try
            {
                result = RollOnTable(masterTable, iRank);
            }
            finally
            {
                bNoTableDiving = bOld;
            }
            // The rank is passed through as the item rank, starting at depth 0.
            dmItem item = MakeItemFromTableResult(result, iRank, 0);
            if (item == null) return null;
            // A creature owner takes priority: the item goes into its inventory and dropTile is
            // ignored; a non-creature owner with no tile just gets the item returned.
            if (owner is dmCreature)
            {
                ((dmCreature)owner).GiveItemToCharacter(item);
            }
            else if (dropTile != null)
            {
                if (tossFrom != null) TossLoot(tossFrom.Location, dropTile.Location, item);
                else DropItemOnTile(item, dropTile);
            }
            return item;
        }

        private static dmItem MakeItemFromTableResult(string result, int iRank, int depth)
        {
            // The depth cap stops tables that point at each other from recursing forever; after
            // nine levels of plain tables the result is no item.
            if (string.IsNullOrEmpty(result) || depth > 8) return null;
            string[] split = result.Trim().Replace('\t', ' ').Split(' ');
            string name = split[0];
            // A leading "table" or "item" word is skipped, so "table X" and "X" both look up X;
            // extra words after the name are ignored.
            if ((name == "table" || name == "item") && split.Length > 1) name = split[1];
            if (name == "none" || name == "nothing") return null;
            dmTable table = GetTableIfExists(name);
            // Treasure tables make the item directly; any other table is rolled again and its
            // result followed one level deeper.
            if (table is dmTreasureTable) return ((dmTreasureTable)table).GenerateItem(iRank);
            if (table != null) return MakeItemFromTableResult(table.RollOnTable(iRank), iRank, depth + 1);
            // A name that matches no table is treated as an item archetype.
            return theGame.SpawnItemFromArchetype(name);
        }

        public static dmItem GenerateItemFromSpecificTable(string tableName, int iLevel)
        {
            dmTable table = GetTableIfExists(tableName);
            if (table == null) return null;
            if (table is dmTreasureTable) return ((dmTreasureTable)table).GenerateItem(iLevel);
            // Plain tables are rolled with no boost and followed starting at depth 1, so this path
            // gets one fewer level before the depth cap.
            return MakeItemFromTableResult(table.RollOnTable(0), iLevel, 1);
        }

        public static dmUpgradeHammer GenerateUpgradeHammerIfPossible(int iLevel)
        {
            dmUpgradeHammer hammer = theGame.SpawnItemFromArchetype("upgrade_hammer") as dmUpgradeHammer;
            if (hammer == null) return null;
            // Picks a hammer type uniformly from 0 up to, but not including, MAX.
            hammer.GenerateEnchantAtRandom((UpgradeHammerType)(RandomInt() % (int)UpgradeHammerType.MAX), iLevel);
            return hammer;
        }

        public static void Debug_GenerateBlueprintItem(int iLevel)
        {
            dmBlueprintItem item = theGame.SpawnItemFromArchetype("blueprint_item") as dmBlueprintItem;
            if (item == null) return;
            item.CreateBlueprintData(iLevel);
            theGame.dungeonMans.GiveItemToCharacter(item);
        }

        public static dmCoins CreateCoinActorForMoney(int iCopper)
        {
            // Chooses the coin archetype by size, using the same thresholds as
            // ConvertIntToCoinString, while iQuantity keeps the full copper amount: 25000 makes a
            // gold pile holding 25000.
            string type = iCopper >= 1000000 ? "platinum" : iCopper >= 10000 ? "gold" : iCopper >= 100 ? "silver" : "copper";
            dmCoins coins = (dmCoins)theGame.SpawnActorFromArchetype("coins_" + type);
            coins.iQuantity = iCopper;
            return coins;
        }

        private static void DropItemOnTile(dmItem item, WorldTile tile)
        {
            // The item is wrapped in a treasure actor placed at the tile's location and added to
            // that tile.
            dmTreasure drop = (dmTreasure)theGame.SpawnActorFromArchetype("standard_treasure");
            drop.Location = tile.Location;
            drop.AssignItem(item, tile.Location);
            theGame.theCurrentLevel.AddObjectToTile(drop, tile);
        }

        /// <summary>
        /// Throws an item from start to end in an arc; it becomes a treasure pile where it lands.
        /// </summary>
        public static void TossLoot(LocValue start, LocValue end, dmItem item)
        {
            if (item == null) return;
            // Uses the item's own sprite unless it has no name, then looks one up by spriteName.
            dmSprite sprite = string.IsNullOrEmpty(item.sprite.Name) ? theGame.theRenderer.GetSpriteByName(item.spriteName) : item.sprite;
            dmParticleEffect p = theGame.SpawnParticle(sprite, (Vector2)start, 2.0f, 2.0f, true, 0.1f, ParticleEndCondition.PEC_Lifespan);
            p.Location = start;
            p.destination = end;
            // Toss speed and the range of toss times are fixed for every item.
            p.fTossTilesPerSecond = 0.08f;
            p.vTossTimeMinMax = new Vector2(0.3f, 0.8f);
            p.SetMoveStyle(ParticleMoveStyle.PMS_Toss);
            p.spawnItemOnEnd = item;
            // The particle carries the item and its landing point, so nothing is placed on the map
            // at the moment of the throw.
            p.itemSpawnDestination = end;
        }

        public static WorldTile GetSuitableNearbyTileForLootToss(LocValue loc)
        {
            wgWorldData level = theGame.theCurrentLevel;
            List<WorldTile> options = new List<WorldTile>();
            // Searches growing squares of radius 1 to 3 and stops at the first radius with any
            // open tile visible from loc; the inner tiles and loc itself are included in each
            // square.
            for (int r = 1; r <= 3 && options.Count == 0; r++)
            {
                for (int x = -r; x <= r; x++)
                {
                    for (int y = -r; y <= r; y++)
                    {
                        WorldTile t = level.GetTile(new LocValue(loc, x, y));
                        // A candidate must exist, not be clipped or a wall, have no blocking actor
                        // and be in line of sight, so loot is never tossed through walls.
                        if (t != null && !t.bClipped && !t.IsWall() && t.GetBlockingActorFromContainedObjects() == null && level.LineOfSightBetween(loc, t.Location))
                        {
                            options.Add(t);
                        }
                    }
                }
            }
            // With nothing suitable the loot stays on the starting tile.
            if (options.Count == 0) return level.GetTile(loc);
            return options[RandomInt() % options.Count];
        }

        /// <summary>
        /// A trivial area is not entered: its treasure is rolled and given to the hero at once.
        /// </summary>
        public static void AutoLootTrivialDungeon(GazetteerLocationEntry entry, wgWorldData level, LocValue heroLoc)
        {
            dmHero hero = theGame.dungeonMans;
            // Prefers the treasure table from the generation data of the gateway just used,
            // falling back to the level's own generation data.
            dmDungeonData data = theGame.GetGenerationDataArchetype(theGame.currentActivatedGateway.areaGenerationData) as dmDungeonData;
            string table = data != null ? data.masterAreaTreasureTable : level.genData.masterAreaTreasureTable;
            // Threat 0 or below still rolls at rank 1.
            int iRank = Math.Max(entry.iThreatLevel, 1);
            // Gives 1 to 3 items; failed rolls are skipped rather than retried.
            int iItems = 1 + RandomInt() % 3;
            for (int i = 0; i < iItems; i++)
            {
                dmItem item = GenerateItemFromMasterTable(table, iRank);
                if (item == null) continue;
                hero.GiveItemToCharacter(item);
                theGame.AddStringToLog("^3" + hero.Name + "^7 loots " + item.GetName() + " from the area.");
            }
            // Coins are rank d100 plus 20 per rank: rank 3 rolls "3d100+60", giving 63 to 360
            // copper.
            int iCoins = RollDice(iRank + "d100+" + (iRank * 20));
            hero.iMoney += iCoins;
            dmRecordBook.AddMoney(iCoins);
            theGame.AddStringToLog("^3" + hero.Name + "^7 finds " + ConvertIntToCoinString(iCoins) + ".");
            // Marking the entry cleared is the last step, after loot and coins have been handed
            // out.
            entry.status = LocationStatus.cleared;
        }

        #endregion

        #region Geometry and directions

        public static float Deg2Rad(float deg)
        {
            // 180 degrees gives pi.
            return (float)(deg * PI_180);
        }

        public static Vector2 RotateVector(Vector2 v, float rad)
        {
            float c = (float)Math.Cos(rad), s = (float)Math.Sin(rad);
            // Standard 2D rotation; with y pointing down on screen a positive angle turns
            // clockwise, so (1,0) by pi/2 becomes (0,1), which points south.
            return new Vector2(v.X * c - v.Y * s, v.X * s + v.Y * c);
        }

        public static Vector2 NLerp(Vector2 a, Vector2 b, float t)
        {
            Vector2 v = Vector2.Lerp(a, b, t);
            // A zero result is returned as it is, because normalising a zero vector gives NaN
            // components.
            if (v.X == 0f && v.Y == 0f) return v;
            v.Normalize();
            return v;
        }

        public static Rectangle Vec2TileRect(Vector2 topLeftPixels)
        {
            // Pixel position is truncated to whole pixels and the size is one tile square.
            return new Rectangle((int)topLeftPixels.X, (int)topLeftPixels.Y, squareTileSize, squareTileSize);
        }

        public static Vector2 ConvertVectorToTileMovementVector(Vector2 v)
        {
            // Math.Round rounds halves to even, so (0.7,-0.3) gives (1,0) but 0.5 gives 0 and 1.5
            // gives 2.
            return new Vector2((float)Math.Round(v.X), (float)Math.Round(v.Y));
        }

        public static Vector2 GetVectorFromCompassDirection(CompassDirection d)
        {
            switch (d)
            {
                case CompassDirection.CD_N: return new Vector2(0, -1);
                case CompassDirection.CD_NE: return new Vector2(1, -1);
                case CompassDirection.CD_E: return new Vector2(1, 0);
                case CompassDirection.CD_SE: return new Vector2(1, 1);
                case CompassDirection.CD_S: return new Vector2(0, 1);
                case CompassDirection.CD_SW: return new Vector2(-1, 1);
                case CompassDirection.CD_W: return new Vector2(-1, 0);
                case CompassDirection.CD_NW: return new Vector2(-1, -1);
            }
            // Any value outside the eight directions gives no movement.
            return Vector2.Zero;
        }

        /// <summary>
        /// NE (1) gives -pi/4 and W (6) gives pi, following the same 0 to 7 clockwise-from-north
        /// numbering.
        /// </summary>
        public static double GetAngleFromCompassDirection(CompassDirection d)
        {
            // Screen angle (y down) in radians: east 0, south pi/2, north -pi/2, as emitters rotate.
            return ((int)d % 8 - 2) * Math.PI / 4.0;
        }

        public static CompassDirection GetDirectionFromNormalizedVector(Vector2 v)
        {
            // A zero vector has no direction and defaults to north.
            if (v.X == 0f && v.Y == 0f) return CompassDirection.CD_N;
            // Arguments are swapped and y is negated so that north (0,-1) gives angle 0 and east
            // (1,0) gives pi/2; the vector needs no normalising because atan2 ignores length.
            double angle = Math.Atan2(v.X, -v.Y);
            int octant = (int)Math.Round(angle / (Math.PI / 4.0));
            // Rounds to the nearest eighth of a turn and wraps negative octants: (-1,-1) gives -1,
            // which becomes 7, northwest; (3,-1) gives about 1.59, which rounds to 2, east.
            return (CompassDirection)((octant + 8) % 8);
        }

        public static CompassDirection GetDirectionFrom(LocValue from, LocValue to)
        {
            return GetDirectionFrom((Vector2)from, (Vector2)to);
        }

        public static CompassDirection GetDirectionFrom(Vector2 from, Vector2 to)
        {
            // Only the difference matters, so the two positions can be any distance apart.
            return GetDirectionFromNormalizedVector(to - from);
        }

        public static CompassDirection GetBounceBasedOnCompassDirections(CompassDirection d, wgWorldData world, WorldTile tile)
        {
            Vector2 v = GetVectorFromCompassDirection(d);
            if (v.X != 0f && v.Y != 0f && tile != null)
            {
                // Off a wall a diagonal keeps the free axis and flips the blocked one.
                bool bXFree = IsOpen(world.GetTile(tile.Location.X + (int)v.X, tile.Location.Y));
                // Tests the tiles one step along each axis from the tile being bounced off.
                bool bYFree = IsOpen(world.GetTile(tile.Location.X, tile.Location.Y + (int)v.Y));
                // Example: going NE (1,-1) with x open and y blocked becomes SE (1,1).
                if (bXFree && !bYFree) return GetDirectionFromNormalizedVector(new Vector2(v.X, -v.Y));
                if (bYFree && !bXFree) return GetDirectionFromNormalizedVector(new Vector2(-v.X, v.Y));
            }
            // Straight directions, or diagonals with both axes open or both blocked, turn back the
            // opposite way: (d + 4) mod 8, so N becomes S.
            return (CompassDirection)(((int)d + 4) % 8);
        }

        private static bool IsOpen(WorldTile t)
        {
            // A missing tile counts as blocked.
            return t != null && !t.bClipped && !t.IsWall() && t.GetBlockingActorFromContainedObjects() == null;
        }

        /// <summary>
        /// Position of a tossed object: straight from a to b, lifted on a parabola whose peak is
        /// half the toss height (in tiles); the out value says whether it is rising or falling.
        /// </summary>
        public static Vector2 GetWorldDrawLocForTossedObject(Vector2 a, Vector2 b, float fLife, float fMaxLife, float fHeight, out CompassDirection vertical)
        {
            // Progress is clamped to 0..1; a zero or negative max life places the object at b.
            float t = fMaxLife > 0f ? MathHelper.Clamp(fLife / fMaxLife, 0f, 1f) : 1f;
            Vector2 pos = Vector2.Lerp(a, b, t);
            // 4t(1-t) is 0 at both ends and 1 at t = 0.5: at t = 0.25 it is 0.75, so the object
            // sits 0.375 times fHeight above the straight line.
            pos.Y -= fHeight * 0.5f * 4f * t * (1f - t);
            vertical = t < 0.5f ? CompassDirection.CD_N : CompassDirection.CD_S;
            return pos;
        }

        public static bool SegmentIntersectSegment(LineSegment a, LineSegment b, ref Vector2 intersection)
        {
            Vector2 r = a.End - a.Start;
            Vector2 s = b.End - b.Start;
            // Cross product of the two directions; near zero means parallel or collinear, which is
            // reported as no hit.
            float denom = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(denom) < 1e-6f) return false;
            Vector2 qp = b.Start - a.Start;
            // t and u are the positions along a and b; both must lie within 0..1 for the crossing
            // to be on both segments, ends included.
            float t = (qp.X * s.Y - qp.Y * s.X) / denom;
            float u = (qp.X * r.Y - qp.Y * r.X) / denom;
            if (t < 0f || t > 1f || u < 0f || u > 1f) return false;
            // The intersection is written only on a hit; on a miss it keeps its previous value.
            intersection = a.Start + r * t;
            return true;
        }

        public static bool SegmentIntersectRectangle(ref Vector2 topLeft, ref Vector2 bottomRight, LineSegment seg)
        {
            // An end point inside or on the rectangle counts as a hit without any edge tests, so a
            // segment wholly inside is also caught.
            if (InRect(seg.Start, topLeft, bottomRight) || InRect(seg.End, topLeft, bottomRight)) return true;
            // The two missing corners are built so the four edges can be tested in turn; topLeft
            // and bottomRight are only read, never changed.
            Vector2 tr = new Vector2(bottomRight.X, topLeft.Y), bl = new Vector2(topLeft.X, bottomRight.Y);
            Vector2 hit = Vector2.Zero;
            return SegmentIntersectSegment(seg, new LineSegment(topLeft, tr), ref hit)
                || SegmentIntersectSegment(seg, new LineSegment(tr, bottomRight), ref hit)
                || SegmentIntersectSegment(seg, new LineSegment(bottomRight, bl), ref hit)
                || SegmentIntersectSegment(seg, new LineSegment(bl, topLeft), ref hit);
        }

        private static bool InRect(Vector2 p, Vector2 tl, Vector2 br)
        {
            // Edges are inclusive and the rectangle is assumed to have topLeft at or above and
            // left of bottomRight.
            return p.X >= tl.X && p.X <= br.X && p.Y >= tl.Y && p.Y <= br.Y;
        }

        #endregion
    }
}
