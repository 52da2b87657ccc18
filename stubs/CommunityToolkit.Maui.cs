// Stand-in for CommunityToolkit.Maui: a popup is a ContentView that ShowPopup puts on the phone's screen,
// AvatarView shows an image source, and GravatarImageSource points at the Gravatar picture of an e-mail.
using System.Security.Cryptography;
using System.Text;
using CommunityToolkit.Maui.ImageSources;
using Stubs;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/toolkit", "CommunityToolkit.Maui.Views")]

namespace CommunityToolkit.Maui.Core
{
    internal static class CoreNamespace { }
}

namespace CommunityToolkit.Maui.Core.Views
{
    internal static class CoreViewsNamespace { }
}

namespace CommunityToolkit.Maui.Views
{
    public class Popup : ContentView
    {
        public event EventHandler Opened;
        public event EventHandler Closed;

        internal void Open()
        {
            lock (Screen.Popups) Screen.Popups.Add(this);
            Opened?.Invoke(this, EventArgs.Empty);
        }

        public void Close()
        {
            lock (Screen.Popups)
                if (!Screen.Popups.Remove(this)) return;
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class PopupExtensions
    {
        public static void ShowPopup(this Page page, Popup popup) => popup.Open();
    }

    public class AvatarView : ContentView
    {
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(AvatarView));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }
    }
}

namespace CommunityToolkit.Maui.ImageSources
{
    public enum DefaultImage { MysteryPerson }

    public class GravatarImageSource : ImageSource
    {
        private string email;
        private DefaultImage image;

        public string Email
        {
            get => email;
            set { email = value; UpdateUri(); }
        }

        public DefaultImage Image
        {
            get => image;
            set { image = value; UpdateUri(); }
        }

        private void UpdateUri()
        {
            var hash = Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes((email ?? "").Trim().ToLowerInvariant())));
            // Image is ignored and d=mp is always sent, unlike the toolkit, which maps Image into
            // that parameter.
            Uri = new Uri("https://www.gravatar.com/avatar/" + hash + "?d=mp");
        }

        public Uri Uri { get; private set; }

        public override bool IsEmpty => email == null;

        public override string ToString() => Uri?.ToString();
    }
}
