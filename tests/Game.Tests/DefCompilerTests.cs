/*
 * Checks the def pipeline from text to objects. A folder of text defs is compiled into one
 * data.dmf and decoded back. Single defs are parsed and built into a perk and a table, whose
 * fields, copies, rolls and save round trip are then asserted. Built serves the last two tests.
 */
using System;
using System.IO;
using DungeonMans;
using Xunit;

namespace Game.Tests
{
    public class DefCompilerTests
    {
        // Parses one def and builds its object from it, as the game's loaders do.
        private static T Built<T>(string def) where T : dmObject, new()
        {
            var defs = new System.Collections.Generic.Dictionary<string, dvDefInfo>();
            // ParseDefString fills the dictionary passed by ref, so Single below fails the test
            // unless the text held exactly one def.
            new dvDefParser().ParseDefString(def, ref defs);
            T built = new T();
            built.BuildFromEntityDef(System.Linq.Enumerable.Single(defs.Values));
            return built;
        }

        [Fact]
        public void CompileFolderPacksTextDefsIntoDmfThatDecodesBack()
        {
            // The folder name is unique per run and ends in the separator, because file names are
            // joined to it by plain concatenation.
            string folder = Path.Combine(Path.GetTempPath(), "defc_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            string alpha = "entityDef \"alpha\"\n{\n\tiValue 1\n}", beta = "entityDef \"beta\"\n{\n\tiValue 2\n}";
            File.WriteAllText(folder + "a.txt", alpha);
            File.WriteAllText(folder + "b.txt", beta);

            new dvDefCompiler().CompileFolderIntoDMF(folder);

            // Only data.dmf is left in the folder after the compile: the two .txt sources are not
            // among its files.
            Assert.Equal(new[] { folder + "data.dmf" }, Directory.GetFiles(folder));
            string decoded = new dvDefCompiler().GetDecodedStringFromFile(folder + "data.dmf");
            Assert.Contains(alpha + "\n\n", decoded);
            Assert.Contains(beta + "\n\n", decoded);
            // Each def comes back followed by two newlines, so the decoded text is exactly both
            // defs plus four characters, with nothing else in it.
            Assert.Equal(alpha.Length + beta.Length + 4, decoded.Length);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void APerkDefinitionReadsItsUniversalDamageTakenModifierAsANumber()
        {
            dmPerk perk = Built<dmPerk>("entityDef perk_thick_skin { class dmPerk name \"Thick Skin\" damagetakenmod -0.25 damagemod 0.5 damagetaken_1 fire,0,-0.5 }");
            Assert.Equal(-0.25f, perk.fUniversalDamageTakenModifier);
            Assert.Equal(-0.5f, Assert.Single(perk.DamageTakenModifiers).fDamageMultiplier);
            // the perk a hero is given is a copy of it, both universal modifiers with it
            dmPerk given = dmGazetteer.GetPerk(perk);
            Assert.Equal(0.5f, given.fUniversalDamageModifier);
            Assert.Equal(-0.25f, given.fUniversalDamageTakenModifier);
        }

        [Fact]
        public void ATableWhoseEntryNamesAnotherTableIsSavedAndReadBack()
        {
            // The quotes keep "table tt_hats" as one entry name despite its space.
            var table = Built<dmTable>("entityDef unique_academy_treasure_rank1 { \"table tt_hats\" 1 weapon_bow 2 }");
            var loaded = new dmTable();
            loaded.ReadFromSaveGame(GameDriver.SavedAndReread(table), null);
            Assert.True(loaded.RemoveEntry("table tt_hats"));
            Assert.True(loaded.RemoveEntry("weapon_bow"));
            Assert.True(loaded.IsEmpty());
            // a table read in order hands the caller's seed strings to the entry it picks
            var greeting = Built<dmTable>("entityDef greeting_by_rank { not_random true \"[s1] waves\" 1 \"[s1] bows\" 2 }");
            // For roll 2 the second entry is picked, and [s1] is filled from the array, giving
            // "Bob bows".
            Assert.Equal("Bob bows", greeting.RollOnTable(2, new[] { "Bob" }));
        }
    }
}
