using Common;
using System;
using System.Linq;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Session store, order numbers and password digests in Common.
    /// Tests that write YtSession join the "Session" collection so they do not run in parallel.
    /// </summary>
    [Collection("Session")]
    public class CommonTests
    {
        [Fact]
        public void SessionValueIsSharedAcrossTypesAndNullClearsIt()
        {
            var tenantId = Guid.NewGuid();
            YtSession<Guid>.TenantId = tenantId;
            Assert.Equal(tenantId, YtSession<Guid?>.TenantId);
            Assert.Equal(tenantId, YtSession.TenantId);

            YtSession<Guid?>.TenantId = null;
            Assert.Equal(Guid.Empty, YtSession<Guid>.TenantId);
            Assert.Equal(Guid.Empty, YtSession.TenantId);
        }

        [Fact]
        public void OrderNumbersHaveLengthAndPrefixAndAreUnique()
        {
            var numbers = Enumerable.Range(0, 20000).AsParallel().Select(_ => Utils.GetRandomOrderNoString(12, "OD")).ToList();
            Assert.All(numbers, n => Assert.Matches("^OD[0-9]{12}$", n));
            Assert.Equal(numbers.Count, numbers.Distinct().Count());
        }

        [Fact]
        public void Md5IsLowerCaseHex()
        {
            Assert.Equal("e10adc3949ba59abbe56e057f20f883e", Utils.Get_MD5("123456"));
        }
    }
}
