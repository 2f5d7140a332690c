using System;
using System.IO;
using Xunit;

namespace RainierCompendium.Tests
{
    public class CompendiumUtilsTests
    {
        private const string ManifestHead = "ManifestFileVersion: 0\nCRC: 1\nAssetBundleManifest:\n  AssetBundleInfos:\n";

        /// <summary>
        /// The random name gives each test its own file. Unwritten, the path points to a missing
        /// file.
        /// </summary>
        private static string TempPath() => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");

        private static string TempFile(string text)
        {
            var path = TempPath();
            File.WriteAllText(path, text);
            return path;
        }

        private static Compendium Update(string text) =>
            CompendiumUtils.UpdateCompendiumFromFile(TempFile(text), new Compendium());

        private static string Entries(string[] names)
        {
            var text = ManifestHead;
            for (int i = 0; i < names.Length; i++) {
                // Doubled braces make a literal "{}" in the interpolated line.
                text += $"    Info_{i}:\n      Name: {names[i]}\n      Dependencies: {{}}\n";
            }
            return text;
        }

        [Fact]
        public void LoadsCompendiumFile()
        {
            // One key,guid pair per line.
            var c = CompendiumUtils.LoadCompendiumFromFile(TempFile("hat_1,g1\nshirt_2,g2\n"));
            Assert.True(c.TryGetGuid("shirt_2", out var guid));
            Assert.Equal("g2", guid);
            Assert.Equal(2, c.ToClientServiceDictionary().Count);
        }

        [Fact]
        public void SavedFileLoadsTheSamePairs()
        {
            var c = new Compendium();
            c.AddKey("a");
            c.SetPair("b", "g2");
            var path = TempPath();
            Assert.True(CompendiumUtils.SaveCompendium(path, c));
            Assert.Equal(c.ToClientServiceDictionary(), CompendiumUtils.LoadCompendiumFromFile(path).ToClientServiceDictionary());
        }

        [Fact]
        public void UpdatesFromAvatarCsv()
        {
            // The header row is skipped, and the "-d.tga" suffix is cut from the texture. Empty
            // textures and other names are ignored, and keys keep the order they first appear in.
            var c = Update("modelName,texture\nm1,shirt_1-d.tga\nm3,\nm4,x.tga\nm2,Hat_2-d.tga\n");
            Assert.Equal(new[] { "shirt_1", "hat_2" }, c.ToClientServiceDictionary().Keys);
        }

        [Fact]
        public void UpdatesFromAvatarManifest()
        {
            var c = Update(Entries(new[] { "hat_12-3-d", "hair_1-2" }));
            Assert.Equal(new[] { "hat_12-3", "hair_1-2" }, c.ToClientServiceDictionary().Keys);
        }

        [Fact]
        public void UpdatesFromCardManifest()
        {
            // The middle part "esc1" is dropped, so each key is "card_" plus the last part.
            var c = Update(Entries(new[] { "card_esc1_fire", "card_esc1_water" }));
            Assert.Equal(new[] { "card_fire", "card_water" }, c.ToClientServiceDictionary().Keys);
        }

        [Fact]
        public void UpdatesFromNameValueLines()
        {
            // Only the comma-separated values after each colon become keys. They are trimmed and
            // lowercased.
            var c = Update("fire: flame, Ember\nwater: wave");
            Assert.Equal(new[] { "flame", "ember", "wave" }, c.ToClientServiceDictionary().Keys);
        }

        [Fact]
        public void CollisionCheckFindsSharedKeys()
        {
            var a = new Compendium();
            a.AddKey("x");
            var b = new Compendium();
            b.AddKey("y");
            Assert.True(CompendiumUtils.HasNoCollisions(a, b));
            // Keys are compared case-insensitively across compendiums.
            b.AddKey("X");
            Assert.False(CompendiumUtils.HasNoCollisions(a, b));
        }

        [Fact]
        public void CollisionCheckFindsSharedGuids()
        {
            var a = new Compendium();
            a.SetPair("x", "g");
            var b = new Compendium();
            b.SetPair("y", "g");
            // A shared guid alone counts as a collision.
            Assert.False(CompendiumUtils.HasNoCollisions(a, b));
        }

        [Fact]
        public void LoadingReadsEveryLineEndingAndSkipsMalformedRows()
        {
            // \r\n, \r and \n all end rows. Blank rows, rows without a comma and rows with an
            // empty key are dropped. A missing file loads as empty.
            var c = CompendiumUtils.LoadCompendium("a,1\r\nb,2\rc,3\n\nd\n,5\n");
            Assert.Equal(new[] { "a", "b", "c" }, c.ToClientServiceDictionary().Keys);
            Assert.Empty(CompendiumUtils.LoadCompendiumFromFile(TempPath()).ToClientServiceDictionary());
        }

        [Fact]
        public void SaveDoesNotOverwriteUnlessAsked()
        {
            var path = TempFile("old");
            var c = new Compendium();
            c.AddKey("a");
            // Without the overwrite flag, an existing file is left untouched.
            Assert.False(CompendiumUtils.SaveCompendium(path, c));
            Assert.Equal("old", File.ReadAllText(path));
            Assert.True(CompendiumUtils.SaveCompendium(path, c, true));
            Assert.StartsWith("a,", File.ReadAllText(path));
        }

        [Fact]
        public void MissingReferenceFileLeavesCompendiumAsItWas()
        {
            var c = new Compendium();
            c.AddKey("a");
            Assert.Same(c, CompendiumUtils.UpdateCompendiumFromFile(TempPath(), c));
            Assert.Single(c.ToClientServiceDictionary());
        }

        [Fact]
        public void AvatarManifestSkipsComponentsAndOddNames()
        {
            // Only the digits-dash-digits form survives. Letter suffixes, extra parts, the thumbs
            // list, a missing dash and three numbers are all skipped.
            var c = Update(Entries(new[] { "hat_1-2", "hat_1-e", "hat_1-m", "hat_1-n", "hat_1-t", "hat_1-a",
                "hat_1-2_b", "hat_1-2_c", "hat_thumbs_list", "hat_12", "hat_1-2-3", "a" }));
            Assert.Equal(new[] { "hat_1-2" }, c.ToClientServiceDictionary().Keys);
        }

        [Fact]
        public void CardManifestSkipsOddNamesAndStopsAtAnotherMiddlePart()
        {
            // The first card fixes the middle part. Non-card names are skipped, and everything
            // after a different middle part is ignored, even "esc1".
            var c = Update(Entries(new[] { "card_esc1_fire", "bad_name", "card_esc1_ice", "card_esc2_wave", "card_esc1_sun" }));
            Assert.Equal(new[] { "card_fire", "card_ice" }, c.ToClientServiceDictionary().Keys);
        }
    }
}
