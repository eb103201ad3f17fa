/*
 * Checks that KSlMetap without a server throws InvalidCastException for wrongly typed arguments,
 * and that Dispose works before any channel exists.
 */
using System;
using KSlMetapBD;
using Xunit;

namespace KSlMetapBD.Tests
{
    public class RulesWithoutServerTests
    {
        [Fact]
        public void CastsOutsideTheTryAndDisposeWithoutChannel()
        {
            var client = new KSlMetap();
            object dataOut;

            Assert.Throws<InvalidCastException>(() => client.AS_DataRequest("P", 5));
            Assert.Throws<InvalidCastException>(() => client.Generic("texto", out dataOut));
            client.Dispose();
        }
    }
}
