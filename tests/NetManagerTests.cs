using System.Collections.Generic;
using Solrenix.Net;
using Xunit;

namespace Solrenix.Tests
{
    public class NetManagerTests
    {
        [Fact]
        public void ParseServerResponseReadsPairsAndLeavesOutOtherPieces()
        {
            Dictionary<string, string> pairs = NetManager.ParseServerResponse("  os=android&update=1&broken&a=b=c\n");

            Assert.Equal(new Dictionary<string, string> { { "os", "android" }, { "update", "1" } }, pairs);
        }
    }
}
