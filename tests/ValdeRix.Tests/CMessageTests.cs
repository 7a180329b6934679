/*
 * Checks that assigning one CMessage's Serialization to a new CMessage restores its Key, Text and
 * IsNew on that copy.
 */
using WraperDeCom;
using Xunit;

namespace ValdeRix.Tests
{
    public class CMessageTests
    {
        [Fact]
        public void SerializationRefillsACopyAsCMessagesDeserializarDoes()
        {
            var original = new CMessage { Text = "Eu consigo", IsNew = false };

            var copy = new CMessage();
            copy.Serialization = original.Serialization;

            Assert.Equal(original.Key, copy.Key);
            Assert.Equal("Eu consigo", copy.Text);
            Assert.False(copy.IsNew);
        }
    }
}
