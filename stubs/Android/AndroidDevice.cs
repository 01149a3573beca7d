// Stand-in for the Android device: it starts the head's launcher activity as Android would, keeps the
// activities, permissions, toasts and the waiting dialogs, and is the screen: what the page on top shows, and
// taps, typing, the back key and answers to dialogs. The device program and the tests use it in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace NortaTro.Device
{
    public sealed partial class AndroidDevice
    {
        private readonly List<Activity> _activities = new List<Activity>();
        private readonly List<object> _dialogs = new List<object>();
        private readonly List<string> _toasts = new List<string>();
        private readonly List<string> _opened = new List<string>();
        private readonly HashSet<string> _granted = new HashSet<string>();
        private (Activity Activity, Intent Intent, int RequestCode)? _pick;
        private List<Page> _shown = new List<Page>();

        private AndroidDevice(HeadlessPlatform platform)
        {
            Platform = platform;
            if (File.Exists(PermissionsFile))
                _granted.UnionWith(File.ReadAllLines(PermissionsFile));
        }

        /// <summary>
        /// The device that runs now (one a process at a time).
        /// </summary>
        public static AndroidDevice Current { get; private set; }

        public HeadlessPlatform Platform { get; }
        public string DataFolder => Platform.DataFolder;
        /// <summary>
        /// The longest a call waits for the app to become idle.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        public bool InBackground { get; private set; }
        public IReadOnlyList<string> Toasts { get { lock (_toasts) return _toasts.ToList(); } }
        /// <summary>
        /// The files and addresses the launcher handed to other apps since the last input.
        /// </summary>
        public IReadOnlyList<string> Opened { get { lock (_toasts) return _opened.ToList(); } }
        private string PermissionsFile => Path.Combine(DataFolder, "permissions.txt");

        #region Start and activities
        /// <summary>
        /// Starts a device with the data folder (a new folder is a fresh device) and launches the activity of the
        /// head assembly marked [Activity(MainLauncher = true)]; returns when the first screen is idle.
        /// </summary>
        public static AndroidDevice Start(Assembly head, string dataFolder)
        {
            dataFolder = Path.GetFullPath(dataFolder);
            Directory.CreateDirectory(Path.Combine(dataFolder, "files"));
            // Environment.SpecialFolder.LocalApplicationData: the app's files in the data folder, as on Android.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dataFolder, "files"));
            var device = Current = new AndroidDevice(new HeadlessPlatform(dataFolder));
            var launcher = head.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            device.StartActivity(launcher, new Intent(Intent.ActionMain));
            device.WaitIdle();
            return device;
        }

        internal void StartActivity(Type type, Intent intent) => Platform.BeginInvokeOnMainThread(() =>
        {
            var previous = _activities.LastOrDefault();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            _activities.Add(activity);
            activity.Create();
            if (activity.IsFinishing)
                return;
            previous?.Pause();
            activity.Start();
            activity.Resume();
        });

        internal void Finished(Activity activity)
        {
            bool wasTop = _activities.LastOrDefault() == activity;
            _activities.Remove(activity);
            if (wasTop)
                _activities.LastOrDefault()?.Resume();
        }

        internal bool IsGranted(string permission) => _granted.Contains(permission);

        /// <summary>
        /// The person refuses the permissions asked for (the device's --refuse-permissions); by default they allow them.
        /// </summary>
        public bool RefusesPermissions { get; set; }

        /// <summary>
        /// The person allows every permission asked for, unless they refuse them; an allowed one is kept in the data folder.
        /// </summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            var answer = RefusesPermissions ? Permission.Denied : Permission.Granted;
            if (!RefusesPermissions)
                _granted.UnionWith(permissions);
            File.WriteAllLines(PermissionsFile, _granted);
            Platform.BeginInvokeOnMainThread(() => activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => answer).ToArray()));
        }

        /// <summary>
        /// The system's picker (a gallery or file pick) is open until the person picks (SupplyPick).
        /// </summary>
        internal void StartActivityForResult(Activity activity, Intent intent, int requestCode) => _pick = (activity, intent, requestCode);

        /// <summary>
        /// The device's input on the UI thread: the file the person picks in the open picker (null: cancelled); the
        /// activity gets it as the intent's data. Returns whether a picker was open.
        /// </summary>
        public bool SupplyPick(string file)
        {
            if (_pick == null)
                return false;
            var (activity, _, requestCode) = _pick.Value;
            _pick = null;
            if (file == null)
                activity.ActivityResult(requestCode, Result.Canceled, null);
            else
                activity.ActivityResult(requestCode, Result.Ok, new Intent { Data = Android.Net.Uri.Parse(new Uri(Path.GetFullPath(file)).AbsoluteUri) });
            return true;
        }

        internal void ShowToast(string text)
        {
            lock (_toasts)
                _toasts.Add(text);
        }

        /// <summary>
        /// The launcher (Essentials) hands a file or an address to another app; the screen shows it.
        /// </summary>
        public void Open(string what)
        {
            lock (_toasts)
                _opened.Add(what);
        }

        /// <summary>
        /// Xamarin.Forms' alert, action sheet and prompt messages are the dialogs on the screen.
        /// </summary>
        internal void SubscribeDialogs()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => _dialogs.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => _dialogs.Add(args));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => _dialogs.Add(args));
        }
        #endregion

        #region Running on the UI thread
        /// <summary>
        /// Runs the action on the UI thread as the person's input and waits until the app is idle.
        /// </summary>
        public void Run(Action action)
        {
            lock (_toasts)
            {
                _toasts.Clear();
                _opened.Clear();
            }
            Platform.OnUi(() => { action(); return 0; }, false);
            WaitIdle();
        }

        /// <summary>
        /// Waits until the UI thread has nothing queued, has been quiet for a moment and no command or handler is
        /// still running (unless a dialog waits for an answer or nothing happened for 3 s); at most Timeout.
        /// Shows the pages that came on top meanwhile (Appearing/Disappearing, as the platform does).
        /// </summary>
        public void WaitIdle()
        {
            long start = Environment.TickCount64;
            while (Environment.TickCount64 - start < Timeout.TotalMilliseconds)
            {
                var (queue, operations, dialog) = Platform.OnUi(() =>
                {
                    if (ShowPages())
                        Platform.MarkActivity();
                    return (Platform.QueueLength, Platform.AsyncOperations, _dialogs.Count > 0);
                }, true);
                long quiet = Environment.TickCount64 - Platform.LastActivity;
                if (queue == 0 && quiet >= 150 && (operations == 0 || dialog || quiet >= 3000))
                    return;
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The page on top (modal first, then into navigation pages).
        /// </summary>
        public Page TopPage => Platform.OnUi(() => PageChain().LastOrDefault(), true);

        private List<Page> PageChain()
        {
            var chain = new List<Page>();
            var main = Application.Current?.MainPage;
            if (main == null)
                return chain;
            var modals = main.Navigation.ModalStack;
            for (Page page = modals.Count > 0 ? modals[modals.Count - 1] : main; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
                chain.Add(page);
            return chain;
        }

        private bool ShowPages()
        {
            var chain = InBackground ? new List<Page>() : PageChain();
            bool changed = false;
            foreach (var page in _shown.Where(p => !chain.Contains(p)).Reverse())
            {
                page.SendDisappearing();
                changed = true;
            }
            foreach (var page in chain.Where(p => !_shown.Contains(p) || !p.IsPlatformEnabled))
            {
                page.IsPlatformEnabled = true;
                page.SendAppearing();
                changed = true;
            }
            _shown = chain;
            // As on the platform, a page pushed on a shown navigation page appears while it is pushed, before the
            // code that pushed it goes on.
            foreach (var navigation in chain.OfType<NavigationPage>().Where(n => _hooked.Add(n)))
                navigation.Pushed += (s, e) => ShowPages();
            return changed;
        }

        private readonly HashSet<NavigationPage> _hooked = new HashSet<NavigationPage>();
        #endregion

        #region The person's input
        private string Input(Action<List<Item>> action)
        {
            lock (_toasts)
            {
                _toasts.Clear();
                _opened.Clear();
            }
            Platform.OnUi(() =>
            {
                if (InBackground)
                {
                    InBackground = false;
                    _activities.LastOrDefault()?.Resume();
                    ShowPages();
                }
                action(Collect());
                return 0;
            }, false);
            WaitIdle();
            return Screen();
        }

        /// <summary>
        /// Taps the visible element with this text (or x:Name): a button, a tap gesture on it or its parents, a
        /// list row, a toolbar item, a picker item, a switch or check box; else a button without text or a check box right after the label with this text.
        /// </summary>
        public string Tap(string textOrName) => Input(items =>
        {
            NoDialog();
            var item = Find(items, textOrName, i => i.Tap != null);
            // A button without text or name (e.g. a selection showing nothing yet) by the label before it; a check box by
            // the label before it also where that label taps only through a parent (e.g. its list row).
            var label = item == null || item.Element is Label ? Find(items.Where(i => i.Element is Label).ToList(), textOrName, i => true) : null;
            var next = label == null ? null : items.Skip(items.IndexOf(label) + 1).FirstOrDefault();
            bool checkBox = next?.Element is CheckBox && ((Label)label.Element).GestureRecognizers.Count == 0;
            item = (checkBox || item == null && next?.Element is Button button && string.IsNullOrEmpty(button.Text)) && next.Tap != null ? next : item;
            (item ?? throw new InvalidOperationException("nicht antippbar: " + textOrName)).Tap();
        });

        /// <summary>
        /// Holds a finger on the visible element with this text (or x:Name): a long press, which reaches the nearest
        /// view (the element or a parent) that takes a secondary click.
        /// </summary>
        public string Hold(string textOrName) => Input(items =>
        {
            NoDialog();
            var item = Find(items, textOrName, i => HoldOf(i.Element) != null) ?? throw new InvalidOperationException("nicht haltbar: " + textOrName);
            HoldOf(item.Element)();
        });

        private static Action HoldOf(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<ClickGestureRecognizer>().FirstOrDefault(g => g.Buttons == ButtonsMask.Secondary) is ClickGestureRecognizer hold)
                    return () => hold.SendClicked(view, ButtonsMask.Secondary);
            }
            return null;
        }

        /// <summary>
        /// Types into the entry/editor/search bar found by x:Name, placeholder, text or the label before it, and
        /// finishes with the keyboard's "done" (Completed).
        /// </summary>
        public string Type(string nameOrPlaceholder, string text) => Input(items =>
        {
            NoDialog();
            var inputs = items.Where(i => i.Element is InputView || i.Element is SearchBar).ToList();
            var item = Find(inputs, nameOrPlaceholder, i => true);
            if (item == null)
            {
                var label = Find(items.Where(i => i.Element is Label).ToList(), nameOrPlaceholder, i => true);
                // A label in a form grid names the input in its row; else the input that follows it.
                item = label?.Element.Parent is Grid form
                    ? inputs.FirstOrDefault(i => i.Element.Parent == form && Grid.GetRow((BindableObject)i.Element) == Grid.GetRow(label.Element))
                    : null;
                item ??= label == null ? null : items.Skip(items.IndexOf(label)).FirstOrDefault(i => inputs.Contains(i));
            }
            if (item == null)
                throw new InvalidOperationException("kein Eingabefeld: " + nameOrPlaceholder);
            var view = (VisualElement)item.Element;
            if (!view.IsEnabled || (view as InputView)?.IsReadOnly == true)
                throw new InvalidOperationException("nicht bearbeitbar: " + nameOrPlaceholder);
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            switch (view)
            {
                case Entry entry: entry.Text = text; ((IEntryController)entry).SendCompleted(); break;
                case Editor editor: editor.Text = text; ((IEditorController)editor).SendCompleted(); break;
                case SearchBar search: search.Text = text; ((ISearchBarController)search).OnSearchButtonPressed(); break;
            }
            view.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
        });

        /// <summary>
        /// The hardware back key: the page on top handles it; otherwise a modal page closes, a navigation page
        /// goes back, and on the first page the app goes to the background.
        /// </summary>
        public string Back() => Input(items =>
        {
            if (_dialogs.Count > 0)
            {
                Answer(_dialogs[_dialogs.Count - 1], null);
                return;
            }
            var main = Application.Current?.MainPage;
            var modals = main?.Navigation.ModalStack;
            if (modals?.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    main.Navigation.PopModalAsync();
            }
            else if (main != null && !main.SendBackButtonPressed())
            {
                InBackground = true;
                _activities.LastOrDefault()?.Pause();
                ShowPages();
            }
        });

        /// <summary>
        /// Answers the dialog on top with a button's text; a prompt takes any other text as the typed answer.
        /// </summary>
        public string Answer(string buttonOrText) => Input(items =>
        {
            if (_dialogs.Count == 0)
                throw new InvalidOperationException("kein Dialog offen");
            Answer(_dialogs[_dialogs.Count - 1], buttonOrText);
        });

        /// <summary>
        /// An NFC tag (its id in hex, e.g. 04A21F or 04:A2:1F) held to the device: the activity gets the intent.
        /// </summary>
        public string Nfc(string tagId) => Input(items =>
        {
            var hex = tagId.Replace(":", "").Replace(" ", "");
            var intent = new Intent("android.nfc.action.TAG_DISCOVERED").PutExtra("android.nfc.extra.ID", Convert.FromHexString(hex));
            _activities.LastOrDefault()?.NewIntent(intent);
        });

        /// <summary>
        /// The visible web page navigates to the url (a link or a script of the page, as the person uses it).
        /// </summary>
        public string Web(string url) => Input(items =>
        {
            NoDialog();
            var web = items.Select(i => i.Element).OfType<WebView>().FirstOrDefault() ?? throw new InvalidOperationException("keine Webseite offen");
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, web.Source, url);
            ((IWebViewController)web).SendNavigating(args);
            if (!args.Cancel)
                web.Source = url;
        });

        private void NoDialog()
        {
            if (_dialogs.Count > 0)
                throw new InvalidOperationException("ein Dialog wartet auf eine Antwort (answer)");
        }

        private void Answer(object dialog, string answer)
        {
            switch (dialog)
            {
                case AlertArguments alert:
                    if (answer != null && answer != alert.Accept && answer != alert.Cancel)
                        throw new InvalidOperationException("keine Schaltfläche: " + answer);
                    _dialogs.Remove(dialog);
                    alert.SetResult(answer != null && answer == alert.Accept);
                    break;
                case ActionSheetArguments sheet:
                    var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null);
                    if (answer != null && !buttons.Contains(answer))
                        throw new InvalidOperationException("keine Auswahl: " + answer);
                    _dialogs.Remove(dialog);
                    sheet.SetResult(answer ?? sheet.Cancel);
                    break;
                case PromptArguments prompt:
                    _dialogs.Remove(dialog);
                    prompt.SetResult(answer == null || answer == prompt.Cancel ? null : answer == prompt.Accept ? prompt.InitialValue ?? "" : answer);
                    break;
            }
        }

        private static Item Find(List<Item> items, string key, Func<Item, bool> usable)
        {
            key = key.Trim();
            var candidates = items.Where(usable).ToList();
            // "text#2": the second element with this text (e.g. an icon that the title bar shows too).
            var nth = System.Text.RegularExpressions.Regex.Match(key, @"^(.+)#(\d+)$");
            if (nth.Success)
                return candidates.Where(i => i.Text?.Trim() == nth.Groups[1].Value).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1);
            return candidates.FirstOrDefault(i => i.Text?.Trim() == key)
                ?? candidates.FirstOrDefault(i => i.Names.Contains(key))
                ?? candidates.FirstOrDefault(i => i.Text?.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        #endregion
    }
}
