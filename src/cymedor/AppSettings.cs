/*
 * Holds the app's settings as five nested sections and stores them together as one JSON file at
 * SettingsManager.savePath. LoadSettings reads that file, or creates the defaults and saves them.
 * SaveChanges rewrites the whole file, and ResetSettings and FixBugsFromOldVersions change fields
 * and then block until that save is done.
 */
using Newtonsoft.Json;

namespace cymedor
{
    /// <summary>
    /// Serialized as a whole with Newtonsoft.Json; a section missing from the file keeps its defaults.
    /// </summary>
    public class AppSettings
    {
        /// <summary>
        /// Each section is created here with its field defaults, so a freshly constructed
        /// AppSettings is already complete.
        /// </summary>
        public Customization customization = new Customization();
        public Networking networking = new Networking();
        public MangaReaderOptions mangaReaderOptions = new MangaReaderOptions();
        public Specials specials = new Specials();
        public Storage storage = new Storage();

        public Task SaveChanges()
        {
            return File.WriteAllTextAsync(SettingsManager.savePath, JsonConvert.SerializeObject(this));
        }

        public void ResetSettings()
        {
            customization = new Customization();
            networking = new Networking();
            mangaReaderOptions = new MangaReaderOptions();
            specials = new Specials();
            storage = new Storage();

            // Wait blocks the calling thread until the file is written; a write failure arrives
            // wrapped in an AggregateException.
            SaveChanges().Wait();
        }

        /// <summary>
        /// Repairs what a settings file of an older version leaves unusable.
        /// </summary>
        public void FixBugsFromOldVersions()
        {
            // An empty or null path is replaced by the default, the DOTAKU folder under the user
            // profile.
            if (string.IsNullOrEmpty(storage.savePath))
            {
                storage.savePath = new Storage().savePath;
            }

            // Saves even when nothing was changed.
            SaveChanges().Wait();
        }

        public class Customization
        {
            /// <summary>
            /// Pages index Themes.themesDictionary with this name, so it has to be one of that
            /// dictionary's keys.
            /// </summary>
            public string appTheme = "Lilac";
            public bool isHaloActive;
            public bool dynamicColorsEnabled;
            public bool isAutoOpenReader;
        }

        public class Networking
        {
            public bool isSmartEcoModeEnabled;
        }

        public class MangaReaderOptions
        {
            public bool isVertical;
            public bool isRightToLeft;
            public bool shouldClear;
            public sbyte imageBorders;
            public bool isAutoLoader;
        }

        public class Specials
        {
            public bool isNsfwActive;
            public bool isEnglishContentEnabled;
        }

        public class Storage
        {
            public string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "DOTAKU");
            public bool isHdDownloading;
        }
    }

    public class SettingsManager
    {
        /// <summary>
        /// Lies beside the profile file.
        /// </summary>
        public static readonly string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "dotakuSettings.json");

        /// <summary>
        /// Missing file gives the defaults, saved right away.
        /// </summary>
        public static Task<AppSettings> LoadSettings()
        {
            // An existing file that is not valid JSON makes DeserializeObject throw; a file
            // containing only null gives a null result.
            if (File.Exists(savePath))
            {
                return Task.FromResult(JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(savePath)));
            }

            AppSettings settings = new AppSettings();
            // Blocks until the defaults are on disk, so the next start finds the file.
            settings.SaveChanges().Wait();
            Console.WriteLine("Созданы настройки по умолчанию.");

            return Task.FromResult(settings);
        }
    }
}
