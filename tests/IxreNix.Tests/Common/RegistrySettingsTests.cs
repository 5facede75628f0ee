using System;
using DynamicArrayNamespace;
using Xunit;

namespace IxreNix.Tests.Common
{
    /// <summary>
    /// Values written through one instance are read back by a fresh one, which loads them from the
    /// registry.
    /// </summary>
    public class RegistrySettingsTests : IDisposable
    {
        private readonly ProductRegistry _registry = new ProductRegistry();

        public void Dispose()
        {
            _registry.Dispose();
        }

        [Fact]
        public void RegisteredItemsRoundTripThroughTheIndexerAndTypedReaders()
        {
            _registry["DSN"] = "ixrenix";
            _registry["Port"] = "3306";
            _registry["Tested"] = "True";
            _registry["Username"] = "ixrenix";

            var reread = new ProductRegistry(_registry.AppName);
            Assert.Equal("ixrenix", reread["DSN"]);
            Assert.Equal(3306, reread.IntegerValue("Port"));
            Assert.True(reread.BooleanValue("Tested"));
            Assert.Equal(0, reread.IntegerValue("Username"));
            Assert.False(reread.BooleanValue("Username"));

            // Null removes the value; a missing value reads as empty text.
            _registry["DSN"] = null;
            Assert.Equal("", new ProductRegistry(_registry.AppName).StringValue("DSN"));
        }

        [Fact]
        public void UnknownOrDuplicateNameThrows()
        {
            Assert.Throws<Exception>(() => _registry["NoSuchItem"]);
            Assert.Throws<Exception>(() => _registry["NoSuchItem"] = "x");
            Assert.Throws<Exception>(() => _registry.AddItem("DSN", "Database Server"));
        }

        [Fact]
        public void FieldsInArrayKeepTheirPositions()
        {
            var array = new DynamicArray();
            array.Field(1).StringValue = "A";
            array.Field(3).StringValue = "C";
            _registry.SetFieldInArray("Database", array);

            DynamicArray reread = new ProductRegistry(_registry.AppName).GetFieldInArray("Database");
            Assert.Equal(3, reread.Count());
            Assert.Equal("A", (string)reread.Field(1));
            // Stored as a space; Mono's registry reads a blank array element back as "".
            Assert.True(string.IsNullOrWhiteSpace(reread.Field(2).StringValue));
            Assert.Equal("C", reread.Field(3).StringValue);

            // Unregistered names are ignored on write and read as an empty array.
            _registry.SetFieldInArray("NoSuchItem", array);
            Assert.Equal(0, _registry.GetFieldInArray("NoSuchItem").Count());
        }
    }
}
