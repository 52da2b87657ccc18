using CSharpShellCore;
using Newtonsoft.Json;
using cymedor.Avatars;
namespace cymedor
{
    /// <summary>
    /// Serialized as a whole with Newtonsoft.Json; every public field ends up in the save file.
    /// </summary>
    public class Profile
    {
        public string userName;
        public AvatarSource avatarSource = AvatarSource.app;
        public string avatarPath;

        public Integrations integrations = new Integrations();

        public Dictionary<string, Folder> folders = new Dictionary<string, Folder>();
        public Dictionary<string, MangaHistoryData> mangaHistoryData = new();

        public List<string> savedManga = new List<string>();

        public List<string> redTags = new List<string>();

        // One write of the profile file at a time; a save that is not awaited may overlap the next.
        private static readonly SemaphoreSlim saveLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Folder creator names are refreshed before saving so the stored folders carry the new
        /// name.
        /// </summary>
        public void ChangeUserName(string newName)
        {
            userName = newName;

            FolderSystem.RefreshFoldersCreatorName();

            // Not awaited; the name change is saved in the background.
            SaveProfile();
        }

        public async Task SaveProfile()
        {
            await saveLock.WaitAsync();
            try
            {
                string json = JsonConvert.SerializeObject(this);

                await File.WriteAllTextAsync(ProfileManager.savePath, json);
            }
            finally
            {
                saveLock.Release();
            }
            
            Console.WriteLine("Профиль сохранен в " + DateTime.Now.ToShortTimeString());
        }

        public void SendJsonToConsole()
        {
            Console.WriteLine(JsonConvert.SerializeObject(this));
        }

        /// <summary>
        /// The new profile replaces App.profile and writes a new file right away; it keeps the titles
        /// of «Сохраненные», whose files stay on the device.
        /// </summary>
        public async Task DeleteProfile()
        {
            File.Delete(ProfileManager.savePath);
            
            Console.WriteLine("Профиль удален.");

            App.profile = await ProfileManager.CreateNewProfile(folders["Сохраненные"].titles);
        }
    }

    public class Integrations
    {
        public Gravatar gravatar = new Gravatar();
    }

    public class Gravatar
    {
        public string email;
    }

    public class MangaHistoryData
    {
        public int contentIndex;
    }
}
