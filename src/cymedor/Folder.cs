namespace cymedor
{
    public class Folder
    {
        public string description;
        public bool isSystemly;
        public string creatorName;
    }

    public class FolderSystem
    {
        public static void CreateNewFolder(string name)
        {
            App.profile.folders.Add(name, new Folder { creatorName = App.profile.userName });
        }

        public static void RefreshFoldersCreatorName()
        {
            foreach (Folder folder in App.profile.folders.Values)
            {
                folder.creatorName = App.profile.userName;
            }
        }
    }
}
