/*
 * Keeps the user's named folders of MangaDex titles in App.profile.folders and edits them in
 * place; none of these methods saves the profile.
 */
using MangaDex;

namespace cymedor
{
    public class Folder
    {
        public string description;
        public bool isSystemly;
        public string creatorName;
        public List<Manga> titles = new List<Manga>();
    }

    public class FolderSystem
    {
        public static void CreateNewFolder(string name)
        {
            // Dictionary.Add throws ArgumentException when a folder with this name already exists.
            App.profile.folders.Add(name, new Folder { creatorName = App.profile.userName });
        }

        /// <summary>
        /// A title already in the folder (by id) is not added again.
        /// </summary>
        public static void AddTitleInFolder(string folderName, Manga manga)
        {
            List<Manga> titles = App.profile.folders[folderName].titles;
            // Titles are compared by MangaDex id, not by reference, so a copy of a title loaded
            // elsewhere still counts as present.
            if (!titles.Any(title => title.id == manga.id))
            {
                titles.Add(manga);
            }
        }

        public static void RefreshFoldersCreatorName()
        {
            foreach (Folder folder in App.profile.folders.Values)
            {
                // Each folder records the user name from when it was created; this rewrites every
                // folder's name after the user name changes.
                folder.creatorName = App.profile.userName;
            }
        }
    }
}
