/*
 * Creates, sets up and loads the user profile, which is stored as JSON in the user's home folder.
 * LoadProfile reads that file and falls back to CreateNewProfile. CreateNewProfile makes
 * App.profile the new instance before SetUpProfile runs, because setup and FolderSystem work
 * through App.profile rather than through a parameter.
 */
using CSharpShellCore;
using cymedor.Avatars;
using Newtonsoft.Json;
using MangaDex;

namespace cymedor
{
    public class ProfileManager
    {
        public static readonly string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "dotakuUserData.json");

        public static async Task<Profile> CreateNewProfile(List<Manga> savedTitles = null)
        {
            Console.WriteLine("Создана новая учетная запись.");
            Profile profile = new Profile();

            App.profile = profile;
            
            // Not awaited, but SetUpProfile contains no await, so all its steps run before this
            // returns; only the file write it starts may still be in progress.
            SetUpProfile(savedTitles);

            return profile;
        }

        private static async void SetUpProfile(List<Manga> savedTitles)
        {
            App.profile.userName = "unknown";

            FolderSystem.CreateNewFolder("Недавние");
            FolderSystem.CreateNewFolder("Сохраненные");

            App.profile.folders["Недавние"].description = "В этой папке хранится манга, которую Вы начали читать.";
            App.profile.folders["Сохраненные"].description = "В этой папке хранится вся скаченная Вами манга. Тайтлы останутся на устройстве даже после удаления приложения.";
            // When this is called from DeleteProfile, it receives the deleted profile's downloaded
            // titles, so they stay listed.
            App.profile.folders["Сохраненные"].titles = savedTitles ?? new List<Manga>();

            App.profile.folders["Недавние"].isSystemly = true;
            App.profile.folders["Сохраненные"].isSystemly = true;

            App.profile.redTags = new() { "Gore", "Sexual Violence", "Loli", "Incest", "Shota"};

            AvatarsManager.SetAvatarFirstTime();

            // Not awaited; the profile's save lock keeps this write from overlapping a later
            // SaveProfile.
            App.profile.SaveProfile();
        }

        /// <summary>
        /// A missing or empty file (as an interrupted write leaves it) creates and saves a fresh profile
        /// instead of failing.
        /// </summary>
        public static async Task<Profile> LoadProfile()
        {
            // JSON that fails to parse throws here instead of falling through to a new profile.
            if (File.Exists(savePath) && JsonConvert.DeserializeObject<Profile>(File.ReadAllText(savePath)) is Profile profile)
            {
                Console.WriteLine("Учетная запись " + profile.userName + " загружена.");

                return profile;
            }
            else
            {
                return await CreateNewProfile();
            }
        }

    }
}
