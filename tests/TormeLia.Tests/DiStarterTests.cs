using System;
using Xunit;

namespace TormeLia.Tests
{
    public class DiStarterTests
    {
        // DiStarter wakes DirectInput once and exits: its Main returns without throwing.
        [Fact]
        public void MainWakesDirectInputAndReturns()
        {
            var main = Type.GetType("DiStarter.Program, DiStarter", true).GetMethod("Main",
                System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            main.Invoke(null, new object[] { new string[0] });
        }
    }
}
