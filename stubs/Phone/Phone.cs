// Stand-in for the phone's screen and touch. Phone starts the app as Android does (MainApplication through
// its (IntPtr, JniHandleOwnership) constructor, then MainActivity) on the stand-in device, and Do runs one
// command a line on the UI thread, waits until the work it started has ended, and returns what was printed:
// show, type <placeholder> = <text>, tap <text>[#n], pick <title> = <item>, check <n>, step <n> = <value>,
// date <dd-MM-yyyy>, tab <title>, back, answer yes|no, wait <ms>, quit.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Android.Runtime;
using MauiApp1;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;

namespace Phone;

public sealed class Phone
{
    static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic);
    readonly StringBuilder _printed = new();
    readonly ConditionalWeakTable<object, View> _rows = new();
    readonly UiThread _ui;
    MainActivity _activity;
    bool _answerNo;

    public bool Quit { get; private set; }

    Phone(string dataDirectory)
    {
        _ui = new UiThread(ex => Print($"ERROR {ex.GetType().Name}: {ex.Message}"));
        Device.Install(dataDirectory, Print);
        DispatcherProvider.SetCurrent(_ui);
        MauiAppCompatActivity.Alerts = Alert;
    }

    public static Phone Start(string dataDirectory)
    {
        if (Environment.GetEnvironmentVariable("API_URL") == null)
            Environment.SetEnvironmentVariable("API_URL", "http://127.0.0.1:5121");
        var phone = new Phone(dataDirectory);
        phone._ui.Run(() =>
        {
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            phone._activity = new MainActivity();
            phone._activity.OnCreate();
        });
        return phone;
    }

    public string Do(string command)
    {
        command = command.Trim();
        int space = command.IndexOf(' ');
        string verb = space < 0 ? command : command[..space], rest = space < 0 ? "" : command[(space + 1)..].Trim();
        if (verb == "wait")
            Thread.Sleep(int.Parse(rest));
        _ui.Run(() => Execute(verb, rest));
        if (Quit)
            _ui.Stop();
        lock (_printed)
        {
            var text = _printed.ToString();
            _printed.Clear();
            return text;
        }
    }

    void Print(string line)
    {
        lock (_printed)
            _printed.AppendLine(line);
    }

    Task<bool> Alert(Page page, AlertArguments alert)
    {
        Print($"ALERT {alert.Title}: {alert.Message}");
        // Alerts complete at once, without waiting for a touch as a phone would. The result is
        // true only when there is an accept button and the last answer command was not no, so an
        // alert with only a cancel button always gives false.
        return Task.FromResult(alert.Accept != null && !_answerNo);
    }

    void Execute(string verb, string rest)
    {
        var (name, value) = Split(rest);
        switch (verb)
        {
            case "show": Show(); break;
            case "type": Find<Entry>(e => e.Placeholder?.Trim() == name, name).Text = value; break;
            case "tap": Tap(rest); break;
            case "pick": Pick(name, value); break;
            case "check": var box = Nth<CheckBox>(name); box.IsChecked = !box.IsChecked; break;
            case "step": Nth<Stepper>(name).Value = double.Parse(value, CultureInfo.InvariantCulture); break;
            case "date": Find<DatePicker>(d => true, "date picker").Date = DateTime.ParseExact(rest, "dd-MM-yyyy", CultureInfo.InvariantCulture); break;
            case "tab": var tabs = Pages().OfType<TabbedPage>().Last(); tabs.CurrentPage = tabs.Children.First(p => p.Title == rest); break;
            case "back": _activity.Window.Page.SendBackButtonPressed(); break;
            case "answer": _answerNo = rest == "no"; break;
            case "wait": break;
            case "quit": Quit = true; break;
            default: Print($"? unknown command: {verb}"); break;
        }
    }

    static (string, string) Split(string text)
    {
        int equals = text.IndexOf('=');
        return equals < 0 ? (text.Trim(), "") : (text[..equals].Trim(), text[(equals + 1)..].Trim());
    }

    // The pages from the window's root to the one on top, through navigation stacks, the flyout's detail
    // and the selected tab.
    List<Page> Pages()
    {
        var pages = new List<Page>();
        for (var page = _activity.Window.Page; page != null;)
        {
            pages.Add(page);
            page = page switch
            {
                NavigationPage navigation => navigation.CurrentPage,
                FlyoutPage flyout => flyout.IsPresented ? flyout.Flyout : flyout.Detail,
                TabbedPage tabs => tabs.CurrentPage,
                _ => null
            };
        }
        return pages;
    }

    // The visible controls of the page on top, in layout order, with the rows of list views.
    List<View> Controls()
    {
        var controls = new List<View>();
        Walk((Element)Pages().Last(), controls);
        return controls;
    }

    void Walk(Element element, List<View> controls)
    {
        if (element is VisualElement { IsVisible: false })
            return;
        if (element is View view)
            controls.Add(view);
        IEnumerable<Element> children = element switch
        {
            ListView list => list.TemplatedItems.OfType<ViewCell>().Select(cell => cell.View),
            ItemsView items => (items.ItemsSource ?? Array.Empty<object>()).Cast<object>().Select(item => Row(items, item)),
            _ => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>()
        };
        foreach (var child in children)
            Walk(child, controls);
    }

    /// <summary>
    /// Each item gets its own row from the template, created once and kept while the item lives. A
    /// real CollectionView only realizes rows for items on screen and recycles them.
    /// </summary>
    View Row(ItemsView items, object item) => _rows.GetValue(item, _ =>
    {
        var row = (View)items.ItemTemplate.CreateContent();
        row.BindingContext = item;
        return row;
    });

    static string Text(Label label) =>
        label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

    static string Describe(View view) => view switch
    {
        Label label => string.IsNullOrWhiteSpace(Text(label)) ? null : Text(label).TrimEnd(),
        Entry entry => $"[{entry.Placeholder}: {(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}]",
        Button button => $"({ButtonName(button)}){(button.IsEnabled ? "" : " disabled")}",
        Picker picker => $"<{picker.Title}: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}>",
        CheckBox box => box.IsChecked ? "[x]" : "[ ]",
        Stepper stepper => $"<- {stepper.Value} +>",
        DatePicker date => $"<{date.Date?.ToString(date.Format, CultureInfo.InvariantCulture)}>",
        _ => null
    };

    static string ButtonName(Button button) =>
        button.Text ?? (button.ImageSource as FileImageSource)?.File ?? SemanticProperties.GetDescription(button);

    void Show()
    {
        var pages = Pages();
        Print($"== {pages.Last().Title} ==");
        foreach (var line in Controls().Select(Describe).Where(line => line != null))
            Print(line);
        if (pages.OfType<TabbedPage>().LastOrDefault() is TabbedPage tabs)
            Print("tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? $"[{p.Title}]" : p.Title)));
        var toolbar = pages.SelectMany(p => p.ToolbarItems).Select(item => $"({item.Text})").ToList();
        if (toolbar.Count > 0)
            Print("toolbar: " + string.Join(" ", toolbar));
    }

    void Tap(string target)
    {
        int hash = target.LastIndexOf('#'), nth = 1;
        if (hash > 0 && int.TryParse(target[(hash + 1)..], out nth))
            target = target[..hash].Trim();
        else
            nth = 1;

        var taps = new List<(string Text, string[] Otherwise, Action Tap)>();
        foreach (var view in Controls())
        {
            if (view is Button button)
                taps.Add((button.Text, [(button.ImageSource as FileImageSource)?.File, SemanticProperties.GetDescription(button)],
                    () => { if (button.IsEnabled) button.SendClicked(); else Print($"? {target} is disabled"); }));
            else if (view is Label label && Tappable(label) is View tappable)
                taps.Add((Text(label)?.Trim(), [], () =>
                {
                    foreach (var gesture in tappable.GestureRecognizers.OfType<TapGestureRecognizer>())
                        SendTapped.Invoke(gesture, [tappable, null]);
                }));
        }
        foreach (var item in Pages().SelectMany(p => p.ToolbarItems))
            taps.Add((item.Text, [], () => ((IMenuItemController)item).Activate()));

        var matches = taps.Where(t => t.Text == target).ToList();
        if (matches.Count == 0)
            matches = taps.Where(t => t.Otherwise.Contains(target)).ToList();
        if (matches.Count < nth)
            Print($"? nothing to tap: {target}");
        else
            matches[nth - 1].Tap();
    }

    // The label itself or the nearest element around it that has a tap gesture.
    static View Tappable(Element element)
    {
        for (; element is View view; element = element.Parent)
            if (view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                return view;
        return null;
    }

    void Pick(string title, string item)
    {
        var picker = Find<Picker>(p => p.Title == title, title);
        int index = picker.Items.IndexOf(item);
        if (index < 0)
            Print($"? {title} has no {item}");
        else
            picker.SelectedIndex = index;
    }

    T Nth<T>(string n) where T : View => Controls().OfType<T>().ElementAtOrDefault(int.Parse(n) - 1) ?? throw new InvalidOperationException($"no {typeof(T).Name} {n} on screen");

    T Find<T>(Func<T, bool> match, string name) where T : View =>
        Controls().OfType<T>().FirstOrDefault(match) ?? throw new InvalidOperationException($"no {typeof(T).Name} '{name}' on screen");
}
