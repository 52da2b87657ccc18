/*
 * Lets the user pick one of the themes in Themes.themesDictionary and switch dynamic colours on or
 * off. Each choice is written to the settings file and then applied at once through App.LoadTheme.
 */
using CSharpShellCore;
using cymedor;

namespace DOTAKU.Pages;

public partial class ThemesViewer : ContentPage
{
    public ThemesViewer()
    {
        InitializeComponent();
        // IsToggled is set before the handler is attached, so filling in the saved state does not
        // fire DynamicColorsToggled and save again.
        dynamicColorsSwitch.IsToggled = App.settings.customization.dynamicColorsEnabled;
        dynamicColorsSwitch.Toggled += DynamicColorsToggled;

        foreach (ThemeColors theme in Themes.themesDictionary.Values)
        {
            Button button = new Button
            {
                Text = theme.themeName,
                BackgroundColor = Color.FromHex(theme.primary),
                TextColor = Color.FromHex(theme.secondary),
                BorderColor = Color.FromHex(theme.halo),
                BorderWidth = 2
            };
            button.Clicked += async (object sender, EventArgs e) =>
            {
                // Only the name is stored; other pages look the theme up in
                // Themes.themesDictionary by this name.
                App.settings.customization.appTheme = theme.themeName;
                await App.settings.SaveChanges();
                ((App)Application.Current).LoadTheme();
                Toast.MakeText("Тема " + theme.themeName + " применена").Show();
            };
            themesLayout.Add(button);
        }
    }

    private async void DynamicColorsToggled(object sender, ToggledEventArgs e)
    {
        App.settings.customization.dynamicColorsEnabled = e.Value;
        await App.settings.SaveChanges();
        ((App)Application.Current).LoadTheme();
    }

    private async void ClosePage(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
