// BraraTor shared core: the app's settings, read from AppShellConfig.json embedded in the core.
using System.IO;
using System.Text.Json;

namespace BraraTor.Config
{
    public class AppShellConfig
    {
        public static AppShellConfig Settings { get; set; } = Load();

        public string Name { get; set; }
        public double FileSizeLimitInMB { get; set; }
        public string DatabaseName { get; set; }

        static AppShellConfig Load()
        {
            using (Stream json = typeof(AppShellConfig).Assembly.GetManifestResourceStream("BraraTor.Config.AppShellConfig.json"))
                return JsonSerializer.Deserialize<AppShellConfig>(json);
        }
    }
}
