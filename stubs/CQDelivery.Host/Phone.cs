// Stand-in for the phone, which is not here: it does what a phone's platform project does for
// the shared code (starts Xamarin.Forms, creates the App, shows its pages and alerts) and
// takes a user's taps, typing, back button, scans and signatures as text commands.
using System.Collections.Concurrent;
using System.Globalization;
using System.Reflection;
using System.Text;
using SignaturePad.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace CQDelivery.Host;

public class Phone : SynchronizationContext, IPlatformServices, IDisposable
{
    const string Help = "Commands: type NAME TEXT | tap NAME-OR-TEXT | tap ROW TEXT | back | scan TEXT | sign X,Y X,Y ... | answer TEXT | help | quit\n";

    readonly BlockingCollection<Action> queue = new();
    readonly List<AlertArguments> alerts = new();
    readonly StringBuilder said = new();
    Thread mainThread = Thread.CurrentThread;
    int requests;

    public Application App { get; }

    public Phone()
    {
        // DependencyService looks for the XAML loader once, in the assemblies loaded by then.
        typeof(Xamarin.Forms.Xaml.Extensions).Assembly.GetTypes();
        Device.PlatformServices = this;
        DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        CQDelivery.Utility.Utility.HttpClient = new HttpClient(new RequestCounter(this));
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
        SetSynchronizationContext(this);
        App = new App();
        App.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Application.MainPage)) Show(App.MainPage); };
        Show(App.MainPage);
        RunUntilIdle();
    }

    public void Dispose() => MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);

    // A page's renderer enables it; until then its alerts are held back.
    static void Show(Page page)
    {
        page.IsPlatformEnabled = true;
        if (page is NavigationPage navigation)
            foreach (var child in navigation.Navigation.NavigationStack)
                child.IsPlatformEnabled = true;
    }

    public Page Page => App.MainPage is NavigationPage navigation ? navigation.CurrentPage : App.MainPage;

    /// <summary>
    /// Carries out one command, lets the app work until it is idle, and returns what was said
    /// and the screen.
    /// </summary>
    public string Run(string line)
    {
        mainThread = Thread.CurrentThread;
        SetSynchronizationContext(this);
        string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0].ToLowerInvariant() : "";
        string argument = words.Length > 1 ? words[1].Trim() : "";
        Execute(() =>
        {
            if (command == "help" || command == "")
                said.Append(Help);
            else if (alerts.Count > 0 && command != "answer")
                said.AppendLine("Answer the alert first.");
            else if (!Do(command, argument))
                said.Append("Unknown command. " + Help);
        });
        RunUntilIdle();
        string screen = said + Screen();
        said.Clear();
        return screen;
    }

    bool Do(string command, string argument)
    {
        string[] parts = argument.Split(' ', 2);
        switch (command)
        {
            case "type":
                if (Find(parts[0]).OfType<Entry>().FirstOrDefault() is Entry entry)
                    entry.Text = parts.Length > 1 ? parts[1] : "";
                else
                    said.AppendLine($"No entry {parts[0]} on this page.");
                return true;
            case "tap":
                Tap(argument, parts);
                return true;
            case "back":
                App.MainPage.SendBackButtonPressed();
                return true;
            case "scan":
                if (Visible(Page).OfType<ZXingScannerView>().FirstOrDefault() is ZXingScannerView scanner)
                    scanner.RaiseScanResult(argument);
                else
                    said.AppendLine("No scanner on this page.");
                return true;
            case "sign":
                Sign(argument);
                return true;
            case "answer":
                var alert = alerts.FirstOrDefault();
                if (alert != null && (Same(alert.Accept, argument) || Same(alert.Cancel, argument)))
                {
                    alerts.Remove(alert);
                    alert.SetResult(Same(alert.Accept, argument));
                }
                else
                    said.AppendLine($"No button {argument} on an open alert.");
                return true;
        }
        return false;
    }

    void Tap(string argument, string[] parts)
    {
        Element target;
        if (int.TryParse(parts[0], out int row) && parts.Length > 1)
            target = Rows(Page).ElementAtOrDefault(row - 1) is View view ? Find(parts[1], view).FirstOrDefault() : null;
        else
            target = (Element)Page.ToolbarItems.FirstOrDefault(item => Same(item.Text, argument)) ?? Find(argument).FirstOrDefault();

        if (target is IButtonController button)
            button.SendClicked();
        else if (target is IMenuItemController item)
            item.Activate();
        else if (target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
            tap.SendTapped(view);
        else
            said.AppendLine($"Nothing to tap named {argument} on this page.");
    }

    void Sign(string argument)
    {
        var points = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(point => point.Split(','))
            .Select(xy => xy.Length == 2 && double.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                && double.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y) ? new Point(x, y) : (Point?)null).ToList();
        var pad = Visible(Page).OfType<SignaturePadView>().FirstOrDefault();
        if (pad == null)
            said.AppendLine("No signature pad on this page.");
        else if (points.Count == 0 || points.Contains(null))
            said.AppendLine("Give the stroke as points X,Y X,Y ...");
        else
            pad.AddStroke(points.Select(point => point.Value));
    }

    // The visible elements named NAME: by x:Name, a button's text or an image's file.
    IEnumerable<Element> Find(string name, Element root = null) =>
        Visible(root ?? Page).Where(e => Same(e.StyleId, name) || Same((e as Button)?.Text, name)
            || Same(((e as Image)?.Source as FileImageSource)?.File, name) || Same(((e as ImageButton)?.Source as FileImageSource)?.File, name));

    static IEnumerable<Element> Visible(Element element)
    {
        if (element is VisualElement visual && !visual.IsVisible)
            yield break;
        yield return element;
        foreach (var child in ((IElementController)element).LogicalChildren)
            foreach (var descendant in Visible(child))
                yield return descendant;
    }

    static IEnumerable<View> Rows(Element page) =>
        Visible(page).OfType<ListView>().SelectMany(list => ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().Select(cell => cell.View));

    // Text as a person reads it: icon-font glyphs left out.
    static string Plain(string text) => text == null ? null : new string(text.Where(c => c < '\uE000' || c > '\uF8FF').ToArray()).Trim();

    static bool Same(string text, string name) => text != null && string.Equals(Plain(text), name, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The page shown, as text, with an open alert last.
    /// </summary>
    public string Screen()
    {
        var page = Page;
        var title = new[] { page.GetType().Name, page.Title, Describe(NavigationPage.GetTitleView(page)) }.Where(t => !string.IsNullOrEmpty(t));
        var screen = new StringBuilder($"=== {string.Join(" ", title)} ===\n");
        foreach (var item in page.ToolbarItems)
            screen.AppendLine($"  [toolbar: {item.Text}]");
        foreach (var element in Visible(page))
        {
            string text = Describe(element);
            if (text != "")
                screen.AppendLine("  " + text);
            if (element is ListView)
            {
                int row = 0;
                foreach (var view in Rows(element))
                    screen.AppendLine($"    {++row}. " + string.Join(" ", Visible(view).Select(Describe).Where(t => t != "")));
            }
        }
        if (alerts.FirstOrDefault() is AlertArguments alert)
            screen.AppendLine($"  ** {alert.Title}: {alert.Message} ** " + string.Join(" ", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(b => $"[{b}]")));
        return screen.ToString();
    }

    static string Describe(Element element) => element switch
    {
        Label label when !string.IsNullOrEmpty(label.Text) => label.Text,
        Entry entry => $"Entry {entry.StyleId}" + (string.IsNullOrEmpty(entry.Placeholder) ? "" : $" ({entry.Placeholder})")
            + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text),
        Button button => $"[{Plain(button.Text)}]" + (button.StyleId != null ? $" {button.StyleId}" : ""),
        ImageButton button => $"[{(button.Source as FileImageSource)?.File}] {button.StyleId}",
        Image image => $"Image {(image.Source as FileImageSource)?.File}",
        ActivityIndicator { IsRunning: true } => "(working...)",
        ZXingScannerView scanner => scanner.IsScanning ? "Camera: scanning (scan TEXT)" : "Camera: off",
        ZXingDefaultOverlay overlay => overlay.TopText,
        SignaturePadView pad => $"Signature pad ({pad.CaptionText}): {pad.StrokeCount} strokes (sign X,Y X,Y ...)",
        _ => ""
    };

    void Execute(Action action)
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            said.AppendLine("The app failed: " + e.Message);
        }
    }

    /// <summary>
    /// Runs the main thread's queue until nothing is queued and no request is in flight.
    /// </summary>
    public void RunUntilIdle()
    {
        while (true)
        {
            if (queue.TryTake(out var action, 50))
                Execute(action);
            else if (Volatile.Read(ref requests) == 0)
                return;
        }
    }

    /// <summary>
    /// Posted work waits in the queue and runs only while Run or RunUntilIdle pumps it, not on a
    /// loop of its own as a phone's main thread does.
    /// </summary>
    public override void Post(SendOrPostCallback callback, object state) => queue.Add(() => callback(state));

    public override SynchronizationContext CreateCopy() => this;

    public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

    public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

    /// <summary>
    /// Every named font size is 14 here, where a phone's platform gives a size for each NamedSize
    /// on that device.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

    public Color GetNamedColor(string name) => Color.Default;

    /// <summary>
    /// Always Light, whatever theme the user has chosen, unlike a phone, which reports its own
    /// setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;

    /// <summary>
    /// Device.RuntimePlatform reads "Console", so code that checks for Android or iOS takes none of
    /// those branches.
    /// </summary>
    public string RuntimePlatform => "Console";

    /// <summary>
    /// Every view measures as zero size here, where a phone's renderers measure the native control,
    /// so layout sizes mean nothing.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new(Size.Zero);

    /// <summary>
    /// From here down, the services throw NotSupportedException: animations, which need a ticker,
    /// Device.StartTimer, Device.OpenUri and isolated storage fail here, where a phone provides
    /// them.
    /// </summary>
    public Ticker CreateTicker() => throw new NotSupportedException();

    public string GetHash(string input) => throw new NotSupportedException();

    public string GetMD5Hash(string input) => throw new NotSupportedException();

    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

    public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

    public void OpenUriAction(Uri uri) => throw new NotSupportedException();

    public void QuitApplication() => throw new NotSupportedException();

    public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

    class SystemResources : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty, so the Device.Styles keys such as TitleStyle stay unresolved,
        /// where a phone supplies them.
        /// </summary>
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    // Counts the app's requests in flight; each answer is read whole before the app sees it, and
    // a request ends only once the app's next step, which its answer runs at once, is queued.
    class RequestCounter : DelegatingHandler
    {
        readonly Phone phone;

        public RequestCounter(Phone phone) : base(new HttpClientHandler()) => this.phone = phone;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Interlocked.Increment(ref phone.requests);
            var answer = new TaskCompletionSource<HttpResponseMessage>();
            Task.Run(async () =>
            {
                try
                {
                    var response = await base.SendAsync(request, cancellationToken);
                    await response.Content.LoadIntoBufferAsync();
                    answer.SetResult(response);
                }
                catch (Exception e)
                {
                    answer.SetException(e);
                }
                Interlocked.Decrement(ref phone.requests);
            });
            return answer.Task;
        }
    }
}
