namespace cymedor;

public partial class TPage : TabbedPage
{
    public TPage()
    {
        InitializeComponent();
    }
}
