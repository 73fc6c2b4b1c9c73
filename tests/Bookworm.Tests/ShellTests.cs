/*
 * Checks that the device key is 16 uppercase hexadecimal characters and identical on repeated
 * calls.
 */
using Bookworm.AppCode;
using Xunit;

namespace Bookworm.Tests
{
    public class ShellTests
    {
        [Fact]
        public void DeviceKey_IsTheSameOnEveryCall()
        {
            string key = AppUtils.getUniqueKey();
            Assert.Matches("^[0-9A-F]{16}$", key);
            Assert.Equal(key, AppUtils.getUniqueKey());
        }
    }
}
