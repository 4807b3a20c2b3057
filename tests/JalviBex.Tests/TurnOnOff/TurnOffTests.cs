using System;
using System.Reflection;
using JalviBex.TurnOff;
using JalviBex.TurnOff.Models;
using Xunit;
using TurnOffAction = JalviBex.TurnOff.Action;

namespace JalviBex.Tests.TurnOnOff
{
    public class TurnOffTests
    {
        /// <summary>
        /// The "/Action=" name is case-sensitive, so the lowercase form gives Undefined. An unknown
        /// value gives Invalid, and the first Action argument wins.
        /// </summary>
        [Theory]
        [InlineData(new[] { "/Action=TurnAvOff" }, TurnOffAction.TurnOffAntiVirus)]
        [InlineData(new[] { "/Action=TurnRealTimeScanningOff" }, TurnOffAction.TurnOffRealTimeScanning)]
        [InlineData(new[] { "/Action=TurnDeepGuardOff" }, TurnOffAction.TurnOffDeepGuard)]
        [InlineData(new[] { "/Action=Foo" }, TurnOffAction.Invalid)]
        [InlineData(new string[0], TurnOffAction.Undefined)]
        [InlineData(new[] { "/action=TurnAvOff" }, TurnOffAction.Undefined)]
        [InlineData(new[] { "/Action=TurnDeepGuardOff", "/Action=TurnAvOff" }, TurnOffAction.TurnOffDeepGuard)]
        public void ActionArgumentPicksTheFeature(string[] args, TurnOffAction expected)
        {
            Assert.Equal(expected, new ProgramOptions(args).Action);
        }

        // TurnOffModel's ctor loads the native turn-off DLL and its commands need WPF, so the
        // re-enable interval rule is reached directly.
        [Theory]
        [InlineData(TurnOnOption.After5Minutes, 5)]
        [InlineData(TurnOnOption.AfterReboot, 0)]
        public void TurnOnOptionGivesMinutesUntilReenable(TurnOnOption option, int minutes)
        {
            // The method is looked up by name. Renaming or making it non-static makes this fail
            // with a null reference, not a compile error.
            MethodInfo interval = typeof(ProgramOptions).Assembly.GetType("JalviBex.TurnOff.Models.TurnOffModel")
                .GetMethod("GetTurnOnInterval", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(TimeSpan.FromMinutes(minutes), (TimeSpan)interval.Invoke(null, new object[] { option }));
        }
    }
}
