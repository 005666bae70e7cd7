using System;
using System.Collections.Generic;
using System.Linq;
using ObroRia.Models.VaultItems;
using ObroRia.Models.VaultItems.Comparers;
using ObroRia.Models.VaultItems.NoteItem;
using Xunit;

namespace ObroRia.Tests
{
    // The vault list sorts its items.
    public class VaultItemSortTests
    {
        private static VaultItem Note(string name, int createdDay) =>
            new NoteItem(Guid.NewGuid().ToString(), "vault", null, null, Guid.NewGuid().ToString(),
                new NoteItemMetadata("hint", name, new DateTime(2020, 1, createdDay), new DateTime(2020, 2, 1), null, null, false), null);

        [Fact]
        public void AlphabeticalPutsNumbersThenSymbolsThenLettersAndEmptyNamesLast()
        {
            var items = new List<VaultItem> { Note("beta", 1), Note("", 2), Note("Alpha", 3), Note("#tag", 4), Note("9lives", 5) };

            items.Sort(new AlphabeticalAscendingComparer());
            Assert.Equal(new[] { "9lives", "#tag", "Alpha", "beta", "" }, items.Select(i => i.Metadata.Name));

            items.Sort(new AlphabeticalDescendingComparer());
            Assert.Equal(new[] { "beta", "Alpha", "#tag", "9lives", "" }, items.Select(i => i.Metadata.Name));
        }

        // A sort needs one answer in either order: entries at rank zero, or without a name, tie.
        [Fact]
        public void EntriesAtRankZeroOrWithoutANameCompareTheSameInEitherOrder()
        {
            var (a, b) = (new RankedVaultItem(Note("a", 1), 0), new RankedVaultItem(Note("b", 2), 0));
            var mostRelevant = new MostRelevantComparer();
            Assert.Equal(-mostRelevant.Compare(a, b), mostRelevant.Compare(b, a));

            var unnamed = Note("", 3);
            Assert.Equal(0, new AlphabeticalAscendingComparer().Compare(unnamed, Note("", 4)));
            Assert.Equal(0, new AlphabeticalDescendingComparer().Compare(unnamed, unnamed));
        }

        [Fact]
        public void RecentlyAddedPutsNewestFirstAndTiesByName()
        {
            var items = new List<VaultItem> { Note("old", 1), Note("b-new", 9), Note("a-new", 9) };

            items.Sort(new RecentlyAddedComparer());

            Assert.Equal(new[] { "a-new", "b-new", "old" }, items.Select(i => i.Metadata.Name));
        }
    }
}
