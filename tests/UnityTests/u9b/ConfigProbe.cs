using System;
using System.IO;
using Xunit;
namespace UnityTests.U9b
{
    public class ConfigProbe
    {
        [Fact]
        public void Probe()
        {
            var home = Path.Combine(Path.GetTempPath(), "u9b-probe-" + Guid.NewGuid().ToString("N"));
            var dir = Path.Combine(home, "Documents", "My Games", ZaldeLix.Versioning.Version.ProductName);
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "Local.ini"), "VolumeMaster=0.25\n");
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(home, "data"));
            Console.WriteLine("PERSONAL " + Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            var c = new FigmentConfiguration();
            Assert.Equal(0.25f, c.VolumeMaster.Value);
        }
    }
}
