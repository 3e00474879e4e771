using System.Reflection;
using IxbeLia.Core;
using Terraria;
using Xunit;

namespace IxbeLia.Tests.Core
{
    public class SettingsTests
    {
        /// <summary>
        /// The engine, sharp display and driver choices are saved; a restart reads them back, and the
        /// engine choice is also what the start reads before any settings load.
        /// </summary>
        [Fact]
        public void EngineAndDisplayChoicesSurviveARestart()
        {
            HeadlessRun.Output.ToString();
            try
            {
                Engine.Set(true);
                DisplayScaling.Set(true);
                GraphicsBackend.Set(2);
                Engine.UseFna = false;
                DisplayScaling.DpiAware = false;
                GraphicsBackend.Driver = 0;
                ClientSettings.Load();
                Assert.True(Engine.UseFna);
                Assert.True(DisplayScaling.DpiAware);
                Assert.Equal(2, GraphicsBackend.Driver);
                MethodInfo configSaysFna = typeof(Engine).GetMethod("ConfigSaysFna", BindingFlags.NonPublic | BindingFlags.Static);
                Assert.True((bool)configSaysFna.Invoke(null, new object[] { new[] { "-savedirectory", Main.SavePath } }));
            }
            finally
            {
                Engine.UseFna = false;
                DisplayScaling.DpiAware = false;
                GraphicsBackend.Driver = 0;
                ClientSettings.Save();
            }
        }
    }
}
