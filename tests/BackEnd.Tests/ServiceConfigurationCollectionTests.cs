/*
 * Checks that setting an element through the name indexer replaces the one of that name without
 * adding a second, and that after removing by name the indexer gives null for that name.
 */
using Lannera.Afx.Services;
using Xunit;

namespace BackEnd.Tests
{
    public class ServiceConfigurationCollectionTests
    {
        [Fact]
        public void AddsReplacesByNameAndRemoves()
        {
            var collection = new ServiceConfigurationCollection();
            collection.Add(new ServiceElement("A") { Type = "TypeA" });
            collection.Add(new ServiceElement("B") { Type = "TypeB" });

            collection["A"] = new ServiceElement("A") { Type = "TypeA2" };
            Assert.Equal(2, collection.Count);
            Assert.Equal("TypeA2", collection["A"].Type);

            collection.Remove("B");
            Assert.Single(collection);
            Assert.Null(collection["B"]);
        }
    }
}
