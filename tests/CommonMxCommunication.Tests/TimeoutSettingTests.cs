/*
 * Checks that the configuration read/write time-out rejects values outside its range, and that
 * saving a valid value sets both static Modbus connection time-outs and persists for new
 * instances.
 */
using CommonMxCommunication;
using CommonMxCommunication.Communications;
using Xunit;

namespace CommonMxCommunication.Tests
{
    // The read/write time-out setting of the configuration protocol.
    public class TimeoutSettingTests
    {
        [Fact]
        public void ValidTimeoutIsSavedAndReadByTheConnection()
        {
            var timeout = new AutoDetectionProtocolReadWriteTimeout();
            var saved = timeout.Value;
            // The saved value is shared beyond this object, so the original is written back in
            // finally.
            try
            {
                // 1499 sits just below the lower bound, and the error names both 1500 and 300000.
                timeout.Value = 1499;
                Assert.False(timeout.IsValid);
                Assert.Contains("1500", timeout.Error);
                Assert.Contains("300000", timeout.Error);

                timeout.Value = 4000;
                Assert.True(timeout.IsValid);
                Assert.Equal(string.Empty, timeout.Error);

                timeout.SaveChanges();
                Assert.Equal(4000, DeviceModbusConnection.ModbusReadTimeout);
                Assert.Equal(4000, DeviceModbusConnection.ModbusWriteTimeout);
                // A fresh instance reads 4000, so the value was persisted and not just held in
                // this object.
                Assert.Equal(4000, new AutoDetectionProtocolReadWriteTimeout().Value);
            }
            finally
            {
                timeout.Value = saved;
                timeout.SaveChanges();
            }
        }
    }
}
