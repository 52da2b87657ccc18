// The stand-in phone's screen: prints the page on it as an indented tree of visible views, numbering what a
// user can touch, and carries out the commands typed at it.
using System.Globalization;
using System.Reflection;
using System.Text;
using CommunityToolkit.Maui.Views;
using Stubs;

namespace Phone;

public class PhoneScreen(PhoneDevice device)
{
    public const string Help = "Команды: tap N [2] | type N TEXT | pick N I | scroll N | tab I | back | network on|off | show | wait SECONDS | quit";

    private readonly List<View> touchables = new();

    public string Render()
    {
        touchables.Clear();
        var text = new StringBuilder();
        Page page = device.CurrentPage;
        text.AppendLine("════ " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " «" + page.Title + "»")
            + "   цвета: " + string.Join(" ", new[] { "Primary", "Secondary", "Tertiary", "Halo" }.Select(key => key + " " + ((Color)device.App.Resources[key]).ToArgbHex())));
        if (page is TabbedPage tabs)
        {
            text.AppendLine("  вкладки: " + string.Join(" | ", tabs.Children.Select((child, i) => (child == tabs.CurrentPage ? "*" : "") + i + " " + child.Title)));
            page = tabs.CurrentPage;
        }
        if (page is ContentPage content) Walk(content.Content, text, 1);
        Popup[] popups;
        lock (Screen.Popups) popups = Screen.Popups.ToArray();
        foreach (var popup in popups)
        {
            text.AppendLine("  ┌ всплывающее окно");
            Walk(popup, text, 2);
        }
        if (device.Dialog != null) text.AppendLine("  (ждёт ответа: одна из кнопок диалога)");
        if (device.FilePicker.Pending != null) text.AppendLine("  (ждёт путь к файлу; пустая строка — отмена)");
        return text.ToString();
    }

    private void Walk(Element element, StringBuilder text, int depth)
    {
        if (Hidden(element)) return;
        var children = Children(element).Where(child => !Hidden(child)).ToList();
        // A row of plain views shows on one line.
        if (element is HorizontalStackLayout or StackLayout { Orientation: StackOrientation.Horizontal } && children.All(child => !Children(child).Any()))
        {
            text.Append(' ', depth * 2).AppendLine(string.Join("   ", children.Select(Line).Where(line => line != null)));
            return;
        }
        string own = Line(element);
        if (own != null) text.Append(' ', depth * 2).AppendLine(own);
        foreach (var child in children) Walk(child, text, own != null ? depth + 1 : depth);
    }

    private static bool Hidden(Element element) => element == null || element is VisualElement { IsVisible: false };

    // A collection view's items are shown through its item template.
    private static IEnumerable<Element> Children(Element element)
    {
        if (element is CollectionView collection)
        {
            if (collection.ItemsSource == null || collection.ItemTemplate == null) return [];
            return collection.ItemsSource.Cast<object>().Select(item =>
            {
                var itemView = (View)collection.ItemTemplate.CreateContent();
                itemView.BindingContext = item;
                return itemView;
            }).ToList();
        }
        return ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
    }

    private string Line(Element element)
    {
        string line = Describe(element)?.Replace("\n", " ⏎ ");
        if (element is View view && IsTouchable(view))
        {
            line = "[" + touchables.Count + "] " + (line ?? element.GetType().Name);
            touchables.Add(view);
        }
        return line;
    }

    private static string Describe(Element element) => element switch
    {
        Label label => "«" + label.Text + "»",
        Button button => "Кнопка «" + button.Text + "»",
        ImageButton button => "Кнопка-картинка " + Source(button.Source),
        Entry entry => "Поле «" + entry.Text + "»" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"),
        Switch toggle => "Переключатель " + (toggle.IsToggled ? "вкл" : "выкл"),
        CheckBox check => "Флажок " + (check.IsChecked ? "вкл" : "выкл"),
        Slider slider => "Ползунок " + slider.Value.ToString(CultureInfo.InvariantCulture) + " (" + slider.Minimum + "…" + slider.Maximum + ")",
        Picker picker => "Список «" + picker.SelectedItem + "»: " + string.Join(" | ", picker.Items.Select((item, i) => i + " " + item)),
        ProgressBar bar => "Полоса " + bar.Progress.ToString("0.00", CultureInfo.InvariantCulture),
        Image image => "Картинка " + Source(image.Source),
        AvatarView avatar => "Аватар " + Source(avatar.ImageSource),
        CollectionView => "Список",
        _ => null
    };

    private static string Source(ImageSource source) => source switch
    {
        null => "(нет)",
        FileImageSource file => file.File,
        UriImageSource uri => uri.Uri?.ToString(),
        StreamImageSource => "(поток)",
        _ => source.ToString()
    };

    private static bool IsTouchable(View view) =>
        view is Button or ImageButton or Switch or CheckBox or Entry or Slider or Picker or CollectionView
        || view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

    // Carries out one typed line; false when the phone is to be switched off.
    public bool Execute(string line)
    {
        if (device.Dialog != null) { device.Answer(line.Trim()); return true; }
        if (device.FilePicker.Pending != null) { device.FilePicker.Pending.SetResult(line); return true; }

        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        try
        {
            switch (words[0])
            {
                case "tap": Tap(Touchable(words[1]), words.Length > 2 ? int.Parse(words[2]) : 1); break;
                case "type": Type(Touchable(words[1]), words.Length > 2 ? words[2] : ""); break;
                case "pick": ((Picker)Touchable(words[1])).SelectedIndex = int.Parse(words[2]); break;
                case "scroll": Scroll((CollectionView)Touchable(words[1])); break;
                case "tab": var tabs = (TabbedPage)device.Window.Page; tabs.CurrentPage = tabs.Children[int.Parse(words[1])]; break;
                case "back": Back(); break;
                case "network": device.Network.Set(words[1] == "on"); break;
                case "wait": device.Ui.Wait(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture))); break;
                case "show": break;
                case "quit": return false;
                default: System.Console.WriteLine(Help); break;
            }
        }
        catch (Exception e) when (e is IndexOutOfRangeException or ArgumentOutOfRangeException or FormatException or InvalidCastException)
        {
            System.Console.WriteLine("Не понял: " + line + "\n" + Help);
        }
        return true;
    }

    private View Touchable(string number) => touchables[int.Parse(number)];

    public static void Tap(View view, int taps = 1)
    {
        switch (view)
        {
            // A tap only raises Clicked. Unlike a touch, it sends no Pressed or Released.
            case Button button when taps == 1: button.SendClicked(); break;
            case ImageButton button when taps == 1: button.SendClicked(); break;
            case Switch toggle: toggle.IsToggled = !toggle.IsToggled; break;
            case CheckBox check: check.IsChecked = !check.IsChecked; break;
            default:
                var gesture = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(tap => tap.NumberOfTapsRequired == taps)
                    ?? throw new ArgumentOutOfRangeException(nameof(taps));
                typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(gesture, [view, null]);
                break;
        }
    }

    // An entry gets the text, completes and loses the focus; a slider gets the value and ends the drag.
    public static void Type(View view, string text)
    {
        if (view is Slider slider)
        {
            // The value jumps at once, and only DragCompleted is sent, with no DragStarted as a
            // drag on a phone would give.
            slider.Value = double.Parse(text, CultureInfo.InvariantCulture);
            ((ISlider)slider).DragCompleted();
            return;
        }
        var entry = (Entry)view;
        ((IView)entry).IsFocused = true;
        // The whole text is set at once, so TextChanged fires once rather than once per keystroke
        // as when typing on a phone.
        entry.Text = text;
        entry.SendCompleted();
        ((IView)entry).IsFocused = false;
    }

    public static void Scroll(CollectionView collection)
    {
        int last = collection.ItemsSource?.Cast<object>().Count() - 1 ?? -1;
        // The scroll jumps straight to the last item, without the intermediate Scrolled events
        // that real scrolling gives.
        collection.SendScrolled(new ItemsViewScrolledEventArgs { FirstVisibleItemIndex = Math.Max(0, last), CenterItemIndex = Math.Max(0, last), LastVisibleItemIndex = last });
        // This is raised on every scroll whatever RemainingItemsThreshold is, unlike
        // CollectionView, which raises it only when that few items remain and never when the
        // threshold is -1.
        collection.SendRemainingItemsThresholdReached();
    }

    // The back button closes the top popup first, as on Android.
    private void Back()
    {
        Popup popup;
        lock (Screen.Popups) popup = Screen.Popups.LastOrDefault();
        if (popup != null)
        {
            popup.Close();
            return;
        }
        var modal = device.Window.Navigation.ModalStack.LastOrDefault();
        if (modal == null) device.Window.Page.SendBackButtonPressed();
        else if (!modal.SendBackButtonPressed()) device.Window.Navigation.PopModalAsync();
    }
}
