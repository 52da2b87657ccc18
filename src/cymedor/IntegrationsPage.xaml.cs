/*
 * Edits the Gravatar e-mail stored in the profile. The entry is filled from it when the page
 * opens, and saving writes it back trimmed and saves the profile.
 */
using CSharpShellCore;

namespace cymedor;

public partial class IntegrationsPage : ContentPage
{
    public IntegrationsPage()
    {
        InitializeComponent();
        gravatarEmailEntry.Text = App.profile.integrations.gravatar.email;
    }

    private async void SaveGravatarEmail(object sender, EventArgs e)
    {
        // An emptied entry disconnects Gravatar.
        App.profile.integrations.gravatar.email = string.IsNullOrWhiteSpace(gravatarEmailEntry.Text) ? null : gravatarEmailEntry.Text.Trim();
        await App.profile.SaveProfile();
        // The toast is shown only after the profile has been written.
        Toast.MakeText("Почта Gravatar сохранена").Show();
    }

    private async void ClosePage(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
