using System;
using Xunit;
using TALTAVIA;

namespace CSharpDemo.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void Opens()
        {
            var cam = new SYSALIOCamera();
            Assert.Equal(0u, cam.Open(0));
            string d = "";
            Assert.Equal(0u, cam.GetDescription(ref d));
            Assert.Contains("HiRes", d);
            Assert.Equal(0u, cam.Close());
        }
    }
}
