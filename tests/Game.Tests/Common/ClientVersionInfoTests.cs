using System.IO;
using RentaLia.Server.Versioning;
using Xunit;

namespace Game.Tests.Common
{
    using ClientVersion = RentaLia.Server.Versioning.ClientVersion;

    public class ClientVersionInfoTests
    {
        [Fact]
        public void VersionsParseAndOrder()
        {
            var v = new ClientVersion("3.1.0B");
            Assert.Equal("3.1b", v.CanonicalVersionString);
            Assert.True(new ClientVersion("2") < new ClientVersion("2a"));
            Assert.True(new ClientVersion("2a") < new ClientVersion("2b"));
            Assert.True(new ClientVersion("2b") < new ClientVersion("3"));
            Assert.True(new ClientVersion("3") < new ClientVersion("3.1"));
            Assert.True(new ClientVersion("3.10") > new ClientVersion("3.9"));
            Assert.Equal(new ClientVersion("1.2.0.0"), new ClientVersion("1.2"));
            Assert.True(ClientVersion.MIN <= v && v <= ClientVersion.MAX);
        }

        [Fact]
        public void CanonicalStringWithoutALetterHasNoSuffix()
        {
            Assert.Equal("1.2", new ClientVersion("1.2.0").CanonicalVersionString);
            Assert.Equal("0", ClientVersion.MIN.CanonicalVersionString);
        }

        [Fact]
        public void NullComparesBelowAnyVersion()
        {
            ClientVersion none = null;
            Assert.True(none < ClientVersion.MIN);
            Assert.False(none > ClientVersion.MIN);
            Assert.True(none == null);
        }

        [Fact]
        public void RangeAndCacheRoundTrip()
        {
            var range = new ClientVersionRange(new ClientVersion("1.5"), new ClientVersion("2.0"));
            Assert.True(range.isClientVersionInRange(new ClientVersion("1.9z")));
            Assert.False(range.isClientVersionInRange(new ClientVersion("2.0a")));

            var stream = new MemoryStream();
            new ClientVersion("4.2c").toCached(new BinaryWriter(stream));
            stream.Position = 0;
            Assert.Equal(new ClientVersion("4.2c"), new ClientVersion(new BinaryReader(stream)));
        }

        [Fact]
        public void NegativePartIsRefused()
        {
            Assert.Throws<System.ArgumentException>(() => new ClientVersion("1.-2"));
        }
    }
}
