/*
 * A first-run page whose Start button sets up the user and replaces the main page with the tabbed
 * TPage.
 */
namespace cymedor;

public partial class WelcomePage : ContentPage
{
    public WelcomePage()
    {
        InitializeComponent();
    }

    private void Start(object sender, EventArgs e)
    {
        App.InitializeUser();
        Application.Current.MainPage = new TPage();
    }
}
