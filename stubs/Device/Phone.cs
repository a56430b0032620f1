// Stand-in for the phone: it starts the real app through MauiProgram.CreateMauiApp(), shows its
// screens as text and delivers the user's input. Its commands are the methods below; the console
// loop and the tests call the same ones.
using System.Collections;
using System.Reflection;
using System.Text;
using EldeLio.Helper;
using Microsoft.Maui.Controls.Internals;

namespace EldeLio.Device
{
    public sealed class Phone
    {
        private static readonly MethodInfo SendTapped =
            typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

        private readonly TextWriter _output;
        private readonly StringBuilder _printed = new();
        private readonly MainLoop _loop;
        private readonly DeviceServices _services;
        private readonly List<(AlertArguments Alert, TaskCompletionSource<bool> Answer)> _alerts = new();
        private readonly Dictionary<CollectionView, (object? Source, int Count, List<View> Items)> _lists = new();
        private Window? _window;
        private Page? _top;

        public Phone(string apiUrl, string folder, TextWriter output)
        {
            _output = output;
            AppSettings.ApiBaseUrl = apiUrl;
            _loop = new MainLoop(ex => Print($"CRASH: {ex.GetType().Name}: {ex.Message}"));
            _services = new DeviceServices(folder, Print);
        }

        public bool IsOn { get; private set; }

        private void Print(string line) => _printed.AppendLine(line);

        /// <summary>
        /// Runs one command line and returns what the phone printed for it.
        /// </summary>
        public string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string Rest(int from) => string.Join(' ', words.Skip(from));
            switch (words.FirstOrDefault())
            {
                case null:
                    return "";
                case "show":
                    return Show();
                case "type" when words.Length > 2 && int.TryParse(words[2], out int row) && Find<CollectionView>(words[1]) != null:
                    return TypeItem(words[1], row, Rest(3));
                case "type" when words.Length > 1:
                    return Type(Rest(1));
                case "pick" when words.Length > 1:
                    return Pick(Rest(1));
                case "tap" when words.Length > 2 && int.TryParse(words[2], out int item) && Find<CollectionView>(words[1]) != null:
                    return TapItem(words[1], item, Rest(3));
                case "tap" when words.Length > 1:
                    return Tap(Rest(1));
                case "tab" when words.Length > 1:
                    return Tab(Rest(1));
                case "back":
                    return Back();
                case "answer" when words.Length > 1:
                    return Answer(Rest(1));
                case "restart":
                    return Start();
                case "quit":
                    IsOn = false;
                    return "";
                default:
                    return Say("Commands: show; type <name> <text>; type <list> <n> <text>; pick <name> <item>; tap <text or name>; " +
                               "tap <list> <n> [<text>]; tab <title>; back; answer <button>; restart; quit");
            }
        }

        /// <summary>
        /// Starts the app on this phone, as a tap on its icon does; a restart starts it again.
        /// </summary>
        public string Start()
        {
            IsOn = true;
            DispatcherProvider.SetCurrent(_loop);
            _services.Install();
            return Step(() =>
            {
                _top = null;
                _alerts.Clear();
                _lists.Clear();
                var app = MauiProgram.CreateMauiApp();
                var context = new MauiContext(new Services(app.Services, Alert));
                var application = app.Services.GetRequiredService<IApplication>();
                ((Application)application).Handler = new Handler(context, Quit);
                _window = (Window)application.CreateWindow(new ActivationState(context));
                _window.Handler = new Handler(context);
            });
        }

        public string Show() => Step(() => { });

        /// <summary>
        /// Types text into an Entry or SearchBar named by its x:Name or placeholder.
        /// </summary>
        public string Type(string nameAndText)
        {
            var (input, text) = Split<InputView>(nameAndText);
            return input == null ? Say("No field " + nameAndText) : Step(() => input.Text = text);
        }

        /// <summary>
        /// Types text into the field inside item n of a list.
        /// </summary>
        public string TypeItem(string list, int n, string text)
        {
            var input = Elements(Item(list, n), true).OfType<InputView>().FirstOrDefault();
            return input == null ? Say($"No field in {list} {n}") : Step(() => input.Text = text);
        }

        public string Pick(string nameAndItem)
        {
            var (picker, item) = Split<Picker>(nameAndItem);
            int index = picker?.Items.IndexOf(item) ?? -1;
            return index < 0 ? Say("Nothing to pick: " + nameAndItem) : Step(() => picker!.SelectedIndex = index);
        }

        /// <summary>
        /// Taps a Button by its text or name, or an element with a tap gesture by its name or the
        /// text or image inside it.
        /// </summary>
        public string Tap(string textOrName)
        {
            var target = Choose(Targets(_top, false), textOrName);
            return target == null ? Say("Nothing to tap: " + textOrName) : Step(() => Press(target));
        }

        /// <summary>
        /// Taps inside item n of a list: the button with that text, or the item's tappable frame,
        /// image or label.
        /// </summary>
        public string TapItem(string list, int n, string text)
        {
            var item = Item(list, n);
            if (item == null)
                return Say($"{list} has no item {n}");
            var targets = Targets(item, true).ToList();
            var target = text == ""
                ? targets.FirstOrDefault(e => e is not Button)
                : Choose(targets, text) ?? targets.FirstOrDefault(e => e is not Button && e.GetType().Name.Equals(text, StringComparison.OrdinalIgnoreCase));
            return target == null ? Say($"Nothing to tap in {list} {n}: {text}") : Step(() => Press(target));
        }

        public string Tab(string title)
        {
            var tabs = (_window?.Page as Shell)?.CurrentItem;
            var tab = tabs?.Items.FirstOrDefault(s => string.Equals(s.Title, title, StringComparison.OrdinalIgnoreCase));
            return tab == null ? Say("No tab " + title) : Step(() => tabs!.CurrentItem = tab);
        }

        /// <summary>
        /// Closes the top modal page, else pops the navigation stack, else presses the back button.
        /// </summary>
        public string Back()
        {
            var root = _window!.Page!;
            return Step(() =>
            {
                if (_window.Navigation.ModalStack.Count > 0)
                    _window.Navigation.PopModalAsync();
                else if (root is NavigationPage navigation && navigation.Navigation.NavigationStack.Count > 1)
                    navigation.PopAsync();
                else if (root is Shell shell && shell.Navigation.NavigationStack.Count > 1)
                    shell.Navigation.PopAsync();
                else if (!root.SendBackButtonPressed())
                    Print("The app closes.");
            });
        }

        /// <summary>
        /// The app quits itself, as on a phone: it closes, and the phone takes no more commands.
        /// </summary>
        private void Quit()
        {
            Print("The app closes.");
            IsOn = false;
        }

        public string Answer(string button)
        {
            // The newest alert is the one on top.
            var waiting = _alerts.LastOrDefault(a => button == a.Alert.Accept || button == a.Alert.Cancel);
            if (waiting.Alert == null)
                return Say("No alert is waiting with the button " + button);
            _alerts.Remove(waiting);
            return Step(() => waiting.Answer.SetResult(button == waiting.Alert.Accept));
        }

        private Task<bool> Alert(Page page, AlertArguments alert)
        {
            var answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _alerts.Add((alert, answer));
            return answer.Task;
        }

        private string Say(string line)
        {
            _output.WriteLine(line);
            return line + Environment.NewLine;
        }

        /// <summary>
        /// Runs the action on the main thread, lets the app settle, fires Appearing on a page that
        /// has just come to the top, and prints the screen.
        /// </summary>
        private string Step(Action action)
        {
            // Whatever the app starts while its pages are attached and shown runs on the main thread too.
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(_loop);
            try
            {
                return Steps(action);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private string Steps(Action action)
        {
            _loop.Run(action);
            for (int i = 0; i < 10 && Attach() is var top && top != _top; i++)
            {
                var old = _top;
                _top = top;
                _loop.Run(() =>
                {
                    (old as IPageController)?.SendDisappearing();
                    (top as IPageController)?.SendAppearing();
                });
            }
            Screen();
            string text = _printed.ToString();
            _printed.Clear();
            _output.Write(text);
            _output.Flush();
            return text;
        }

        /// <summary>
        /// Gives the window's pages their handlers, as the platform would, and answers the top page:
        /// the top modal page, else the navigation stack's, else the current Shell tab's.
        /// </summary>
        private Page? Attach()
        {
            var root = _window?.Page;
            if (root == null)
                return null;
            Attach(root);
            if (root is Shell shell && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                Attach(content.GetOrCreateContent());
            var top = _window!.Navigation.ModalStack.LastOrDefault()
                ?? (root as NavigationPage)?.CurrentPage
                ?? (root as Shell)?.CurrentPage
                ?? root;
            Attach(top);
            return top;
        }

        private void Attach(Page page)
        {
            if (page.Handler == null)
                page.Handler = new Handler(_window!.Handler!.MauiContext!);
        }

        private void Screen()
        {
            if (_top == null)
                return;
            Print($"== {_top.GetType().Name}" + (string.IsNullOrEmpty(_top.Title) ? "" : $" \"{_top.Title}\"") + " ==");
            if (_window?.Page is Shell { CurrentItem: { } tabs })
                Print("Tabs: " + string.Join(" | ", tabs.Items.Select(s => s == tabs.CurrentItem ? $"[{s.Title}]" : s.Title)));
            Show(_top, "  ");
            foreach (var (alert, _) in _alerts)
                Print($"ALERT {alert.Title}: {Flat(alert.Message)} [{string.Join(", ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null))}]");
        }

        private void Show(Element element, string pad)
        {
            if (element is VisualElement { IsVisible: false })
                return;
            string name = string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;
            switch (element)
            {
                case Label label:
                    Print($"{pad}Label{name}: {Flat(label.Text ?? label.FormattedText?.ToString())}");
                    break;
                case Entry or SearchBar:
                    var input = (InputView)element;
                    Print($"{pad}{element.GetType().Name}{name} ({input.Placeholder}): {input.Text}");
                    break;
                case Picker picker:
                    Print($"{pad}Picker{name} ({picker.Title}) [{string.Join(", ", picker.Items)}]: " +
                          (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : ""));
                    break;
                case Button button:
                    Print($"{pad}Button{name}: {button.Text}" + (button.IsEnabled ? "" : " (disabled)"));
                    break;
                case Image image:
                    Print($"{pad}Image{name}: {Source(image.Source)}");
                    break;
                case ActivityIndicator { IsRunning: true }:
                    Print($"{pad}ActivityIndicator{name}: running");
                    break;
                case CollectionView list:
                    var items = Items(list);
                    Print($"{pad}List{name}: {items.Count} items" + (items.Count == 0 && list.EmptyView is string empty ? $" ({empty})" : ""));
                    for (int i = 0; i < items.Count; i++)
                    {
                        Print($"{pad}  [{i + 1}]");
                        Show(items[i], pad + "    ");
                    }
                    return;
            }
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
                Show(child, pad);
        }

        private static string Flat(string? text) => text?.Replace("\n", " / ") ?? "";

        private static string Source(ImageSource? source) => source switch
        {
            UriImageSource uri => uri.Uri?.ToString() ?? "",
            FileImageSource file => file.File,
            null => "",
            _ => "(picture)"
        };

        /// <summary>
        /// The item views of a list, made from its template for each item as the platform would; they
        /// are kept while the list shows the same items.
        /// </summary>
        private List<View> Items(CollectionView list)
        {
            var source = list.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            if (_lists.TryGetValue(list, out var shown) && shown.Source == list.ItemsSource && shown.Count == source.Count)
                return shown.Items;
            var views = source.Select(item =>
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
                var view = (View)template.CreateContent();
                view.BindingContext = item;
                view.Parent = list;
                return view;
            }).ToList();
            _lists[list] = (list.ItemsSource, source.Count, views);
            return views;
        }

        /// <summary>
        /// Item n (from 1) of the named list, or null when it has no such item.
        /// </summary>
        private View? Item(string list, int n)
        {
            var items = Items(Find<CollectionView>(list)!);
            return n >= 1 && n <= items.Count ? items[n - 1] : null;
        }

        private IEnumerable<Element> Elements(Element? element, bool intoLists)
        {
            if (element == null || element is VisualElement { IsVisible: false })
                yield break;
            yield return element;
            IEnumerable children = element is CollectionView list
                ? (intoLists ? Items(list) : Array.Empty<Element>())
                : ((IVisualTreeElement)element).GetVisualChildren();
            foreach (var child in children.OfType<Element>())
                foreach (var inner in Elements(child, intoLists))
                    yield return inner;
        }

        private T? Find<T>(string name) where T : Element =>
            Elements(_top, false).OfType<T>().FirstOrDefault(e => e.StyleId == name);

        /// <summary>
        /// Splits "name text" where the name is an x:Name, or a placeholder or title of several words.
        /// </summary>
        private (T?, string) Split<T>(string line) where T : Element
        {
            var candidates = Elements(_top, true).OfType<T>().ToList();
            var words = line.Split(' ');
            for (int i = 1; i <= words.Length; i++)
            {
                string name = string.Join(' ', words.Take(i));
                var found = candidates.FirstOrDefault(e => e.StyleId == name
                    || (e as InputView)?.Placeholder == name || (e as Picker)?.Title == name);
                if (found != null)
                    return (found, string.Join(' ', words.Skip(i)));
            }
            return (null, "");
        }

        private IEnumerable<Element> Targets(Element? root, bool intoLists) =>
            Elements(root, intoLists).Where(e => e is Button || e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any());

        /// <summary>
        /// The target named by the text, or showing it itself, else the first one holding a label or
        /// image that shows it.
        /// </summary>
        private Element? Choose(IEnumerable<Element> targets, string text)
        {
            var list = targets.ToList();
            return list.FirstOrDefault(e => Shows(e, text))
                ?? list.FirstOrDefault(e => e is not Button && Elements(e, false).Any(inner => Shows(inner, text)));
        }

        private static bool Shows(Element element, string text) =>
            element.StyleId == text || element switch
            {
                Button button => button.Text == text,
                Label label => label.Text == text,
                Image image => Source(image.Source) == text,
                _ => false
            };

        private void Press(Element target)
        {
            if (target is Button button)
            {
                if (button.IsEnabled)
                    button.SendClicked();
                else
                    Print("The button is disabled.");
                return;
            }
            foreach (var tap in ((View)target).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                SendTapped.Invoke(tap, new object?[] { target, null });
        }
    }
}
