/*
 * Checks with xUnit facts that a Compendium keeps keys and GUIDs paired in both directions and
 * normalizes keys before storing them. Each fact builds its own Compendium, so facts share no
 * state and can run in any order.
 */
using System.Collections.Generic;
using Xunit;

namespace RainierCompendium.Tests
{
    public class CompendiumTests
    {
        [Fact]
        public void AddKeyPairsKeyAndGuidBothWays()
        {
            var c = new Compendium();
            // Spaces and capitals are stripped, so "hat_01" is stored and the upper-case lookup
            // still matches.
            Assert.True(c.AddKey("  Hat_01 "));
            Assert.True(c.TryGetGuid("HAT_01", out var guid));
            Assert.True(c.TryGetKey(guid, out var key));
            Assert.Equal("hat_01", key);
        }

        [Fact]
        public void DictionariesHandOverAndBack()
        {
            var c = new Compendium();
            c.AddKey("a");
            c.SetPair("B", "guid-b");
            var fromServiceClient = new Compendium();
            // Each copy is filled from one direction only, yet the asserts expect both
            // dictionaries to match the source.
            fromServiceClient.FromServiceClientDictionary(c.ToServiceClientDictionary());
            var fromClientService = new Compendium();
            fromClientService.FromClientServiceDictionary(c.ToClientServiceDictionary());
            Assert.Equal(c.ToClientServiceDictionary(), fromServiceClient.ToClientServiceDictionary());
            Assert.Equal(c.ToClientServiceDictionary(), fromClientService.ToClientServiceDictionary());
            Assert.Equal(c.ToServiceClientDictionary(), fromServiceClient.ToServiceClientDictionary());
        }

        [Fact]
        public void AddKeyKeepsTheGuidOfAnExistingKey()
        {
            var c = new Compendium();
            c.AddKey("a");
            c.TryGetGuid("a", out var guid);
            // A key differing only in case counts as a duplicate: false is returned and the first
            // GUID stays.
            Assert.False(c.AddKey("A"));
            c.TryGetGuid("a", out var after);
            Assert.Equal(guid, after);
        }

        [Fact]
        public void SetPairRefusesHalfMatchesAndAcceptsAMatch()
        {
            var c = new Compendium();
            Assert.True(c.SetPair("a", "g1"));
            // A pair clashing on one side only is refused, while restating the stored pair in
            // other casing succeeds.
            Assert.False(c.SetPair("a", "g2"));
            Assert.False(c.SetPair("b", "g1"));
            Assert.True(c.SetPair("A", "g1"));
            Assert.Equal(new Dictionary<string, string> { ["a"] = "g1" }, c.ToClientServiceDictionary());
            Assert.Equal(new Dictionary<string, string> { ["g1"] = "a" }, c.ToServiceClientDictionary());
        }

        [Fact]
        public void LookupMisses()
        {
            var c = new Compendium();
            c.AddKey("a");
            Assert.False(c.TryGetGuid(null, out _));
            Assert.False(c.TryGetGuid("", out _));
            Assert.False(c.TryGetKey("nope", out var key));
            // A missed key lookup yields an empty string, not null.
            Assert.Equal("", key);
        }
    }
}
