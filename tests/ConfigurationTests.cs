/*
 * Checks the reading of server settings and paths from Configuration, the address helpers of
 * DataSyncHelper, and the SerializableInputChannel conversions. The expected setting values come
 * from the test project's app settings, so changing that file changes these tests.
 */
using System;
using System.IO;
using TalleRia.InterActive.Internal;
using TalleRia.Interop.SmIa;
using Xunit;

namespace Backend.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ServerConfigIsReadFromAppSettingsForEachKeyFamily()
        {
            Assert.Equal("8184", Configuration.GetServerConfig(Configuration.BackendServerConfigKeys.Port));
            Assert.Equal("/var/cache/datasync", Configuration.GetServerConfig(Configuration.CacheServerConfigKeys.CacheRoot));
            Assert.Equal("2", Configuration.GetServerConfig(Configuration.CacheServerOpParams.HighPrioInterval));
            // A key with no entry comes back as null, not as an empty string.
            Assert.Null(Configuration.GetServerConfig(Configuration.CacheServerOpParams.LowPrioInterval));
            Assert.EndsWith(Path.Combine("Contoso", "SM DataDistribution", "Config", "SmDdLog.ini"),
                Configuration.GetPath(Configuration.SpecialFile.LogConfig));
        }

        [Fact]
        public void AddressesAreTakenApart()
        {
            Assert.Equal("host:8084/DataSync", DataSyncHelper.TrunctedAddress("net.tcp://host:8084/DataSync"));
            // An upper-case scheme with backslashes is stripped too, and an address with no scheme
            // comes back unchanged.
            Assert.Equal("host:443", DataSyncHelper.TrunctedAddress("HTTPS:\\\\host:443"));
            Assert.Equal("host:80", DataSyncHelper.TrunctedAddress("host:80"));
            Assert.Equal("host", DataSyncHelper.BaseAddress("tcp://host:8084"));
            Assert.Equal("host", DataSyncHelper.BaseAddress("http://host"));
            // Unlike BaseAddress, AddressWithoutPort keeps the scheme and only drops the port, if
            // there is one.
            Assert.Equal("https://host", DataSyncHelper.AddressWithoutPort("https://host:443"));
            Assert.Equal("http://host", DataSyncHelper.AddressWithoutPort("http://host"));
            Assert.Equal(8085, DataSyncHelper.Port("net.tcp:\\\\host:8085"));
        }

        [Fact]
        public void PortOfAnAddressWithoutOneIsRefused()
        {
            // With no port after the host, Port throws instead of returning a default.
            ArgumentException error = Assert.Throws<ArgumentException>(() => DataSyncHelper.Port("https://host"));
            Assert.Equal("Incorrect port number", error.Message);
        }

        [Fact]
        public void InputChannelConvertsBothWaysAndPrints()
        {
            SInputChannel ic = new SInputChannel { bw = Bandwidth.Narrow, res = Resolution.Bits8, type = InputChannelId.Telephone };
            SerializableInputChannel serializable = new SerializableInputChannel(ic);
            Assert.Equal("Narrow|Bits8|Telephone", serializable.ToString());
            // The implicit conversion back to SInputChannel keeps all three fields, since the
            // struct compares equal field by field.
            SInputChannel back = serializable;
            Assert.Equal(ic, back);
        }
    }
}
