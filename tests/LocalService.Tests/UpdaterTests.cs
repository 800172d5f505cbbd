using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// The updaters' version numbers (P5, P6): Constant.cs of 001_AutoUpdate and 004_Update, linked in.
    /// </summary>
    public class UpdaterTests
    {
        [Fact]
        public void VersionsCompareByEachPart()
        {
            Assert.True(AutoUpdate.Constant.ToLongVersion("V1.10.0.0") < AutoUpdate.Constant.ToLongVersion("V2.0.0.0"));
            Assert.True(AutoUpdate.Constant.ToLongVersion("V1.0.0.9") < AutoUpdate.Constant.ToLongVersion("V1.0.0.10"));
            Assert.True(Update.Constant.ToLongVersion("V1.10.0.0") < Update.Constant.ToLongVersion("V2.0.0.0"));
            Assert.True(Update.Constant.ToLongVersion("V1.0.0.9") < Update.Constant.ToLongVersion("V1.0.0.10"));
        }
    }
}
