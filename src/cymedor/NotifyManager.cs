/*
 * Builds a notification panel from a Notify's header and message and adds it to the given Grid.
 * The background is the tertiary colour of the theme named by App.settings.customization.appTheme.
 * A name that is not in Themes.themesDictionary throws KeyNotFoundException.
 */
namespace cymedor;

public class NotifyManager
{
    public static void SendNotify(Grid grid, Notify notify)
    {
        var notifyWidget = CreateNotify(notify);  // Создаем уведомление
        // No row or column is set, so the panel lands in the grid's first cell.
        grid.Children.Add(notifyWidget);  // Добавляем уведомление в Grid
    }

    private static Border CreateNotify(Notify notify)
    {
        var header = new Label
        {
            Text = notify.header,
            FontSize = 20,
            FontAttributes = FontAttributes.Bold,
            HorizontalOptions = LayoutOptions.CenterAndExpand
        };

        var message = new Label
        {
            Text = notify.message,
            FontSize = 17
        };

        var vert = new StackLayout
        {
            Children =
            {
                header,
                message,
            },
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.Center,
            BackgroundColor = Color.FromHex(Themes.themesDictionary[App.settings.customization.appTheme].tertiary)
        };

        return new Border
        {
            Content = vert,

        };
    }
}
