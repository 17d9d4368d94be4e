// Stand-in for the Android OS: the device itself. It keeps the activity stack, runs the one UI thread, holds
// the storage folder, the installed packages and the granted permissions, and the dialogs and system questions
// that wait for the person. The console (stubs/Device) and the tests drive the app through this class.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    public class Device
    {
        public static Device Current { get; private set; }

        internal const string InstallPermission = "android.permission.REQUEST_INSTALL_PACKAGES";
        const string AndroidNs = "http://schemas.android.com/apk/res/android";
        const string ConfirmAnswer = "standin.confirm.ANSWER";

        public readonly string Folder;
        readonly Assembly app;
        readonly TextWriter output;
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread uiThread;
        int pending;
        readonly List<Activity> stack = new List<Activity>();
        readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        readonly List<(string Text, Action<bool> Answer)> requests = new List<(string, Action<bool>)>();
        readonly Dictionary<string, string> values = new Dictionary<string, string>();
        List<string> shown = new List<string>();
        Activity shownTop;

        public string AppPackage { get; private set; }
        public PackageManager PackageManager { get; } = new PackageManager();
        public Activity Top => stack.LastOrDefault();
        public AlertDialog Dialog => dialogs.LastOrDefault();

        public Device(string folder, Assembly app, TextWriter output)
        {
            Folder = Path.GetFullPath(folder);
            this.app = app;
            this.output = output;
            Current = this;
            uiThread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            uiThread.Start();
        }

        /// <summary>Installs the app from its manifest and launches its MainLauncher activity.</summary>
        public void Launch()
        {
            var manifest = Load("Properties/AndroidManifest.xml").DocumentElement;
            AppPackage = manifest.GetAttribute("package");
            Install(AppPackage, manifest.GetAttribute("versionName", AndroidNs));
            foreach (var name in app.GetManifestResourceNames().Where(n => n.StartsWith("Resources/values/")))
                foreach (var e in Load(name).DocumentElement.ChildNodes.OfType<XmlElement>())
                    values[e.Name + "/" + e.GetAttribute("name")] = e.InnerText;

            var files = Path.Combine(Folder, "data", AppPackage, "files");
            Directory.CreateDirectory(files);
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files);

            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Post(() => StartActivity(new Intent(null, main)));
            WaitIdle();
        }

        /// <summary>One console command: tap ID, type ID TEXT, yes, no, allow, deny, back, show.</summary>
        public void Run(string line)
        {
            var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            switch (words.FirstOrDefault())
            {
                case null:
                    break;
                case "tap":
                case "type":
                    Invoke(() =>
                    {
                        var view = View(words.ElementAtOrDefault(1));
                        if (view == null)
                            Print("no view " + words.ElementAtOrDefault(1));
                        else if (words[0] == "type")
                            ((TextView)view).Text = words.ElementAtOrDefault(2) ?? "";
                        else if (view.Enabled)
                            view.PerformClick();
                        else
                            Print(view.IdName + " is disabled");
                    });
                    break;
                case "yes":
                case "no":
                    if (WaitFor(() => dialogs.Count > 0, "no dialog is open"))
                        Invoke(() =>
                        {
                            var dialog = dialogs[dialogs.Count - 1];
                            dialogs.Remove(dialog);
                            dialog.Answer(words[0] == "yes");
                        });
                    break;
                case "allow":
                case "deny":
                    if (WaitFor(() => requests.Count > 0, "the system asks nothing"))
                        Invoke(() =>
                        {
                            var request = requests[0];
                            requests.RemoveAt(0);
                            request.Answer(words[0] == "allow");
                        });
                    break;
                case "back":
                    Invoke(() => Top?.Finish());
                    break;
                case "show":
                    Invoke(() => Show(true));
                    break;
                default:
                    Print("commands: tap ID, type ID TEXT, yes, no, allow, deny, back, show, quit");
                    break;
            }
            WaitIdle();
        }

        public View View(string idName) => Top?.Views.FirstOrDefault(v => v.IdName == idName);

        /// <summary>Waits up to 30 seconds for what the person waits for; says so when it does not come.</summary>
        public bool WaitFor(Func<bool> condition, string failure)
        {
            var end = DateTime.Now.AddSeconds(30);
            WaitIdle();
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    Print(failure);
                    return false;
                }
                Thread.Sleep(20);
            }
            return true;
        }

        public void WaitIdle()
        {
            while (Volatile.Read(ref pending) > 0)
                Thread.Sleep(10);
        }

        #region UI thread and screen

        void Loop()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Print("error: " + e);
                }
                Show(false);
                Interlocked.Decrement(ref pending);
            }
        }

        internal void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        internal void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == uiThread)
                action();
            else
                Post(action);
        }

        // as on Android, a view changed off the UI thread throws (and a thread that fails ends the app)
        internal void CheckUiThread()
        {
            // Android reports this with CalledFromWrongThreadException. Here it is an
            // InvalidOperationException with the same message, so code that catches the Android
            // type will not catch it.
            if (Thread.CurrentThread != uiThread)
                throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }

        void Invoke(Action action)
        {
            Post(action);
            WaitIdle();
        }

        internal void Print(string line)
        {
            lock (output)
                output.WriteLine(line);
        }

        // prints the whole screen when it is new, else the lines that changed
        void Show(bool all)
        {
            var lines = new List<string>();
            if (Top != null)
            {
                lines.Add("screen: " + Top.GetType().Name);
                lines.AddRange(Top.Views.Where(v => v.IdName != null).Select(v => "  " + v));
                lines.AddRange(dialogs.Select(d => "  dialog: " + d));
                lines.AddRange(requests.Select(r => "  asks: " + r.Text + " (allow/deny)"));
            }
            foreach (var line in lines.Where(l => all || Top != shownTop || !shown.Contains(l)))
                Print(line);
            shown = lines;
            shownTop = Top;
        }

        internal List<View> Inflate(int layout)
        {
            var views = new List<View>();
            foreach (XmlElement e in Load("Resources/layout/" + ResourceName("Layout", layout) + ".xml").SelectNodes("//*"))
            {
                var type = typeof(View).Assembly.GetType("Android.Widget." + e.Name);
                if (type == null || !typeof(View).IsAssignableFrom(type))
                    continue; // layouts only hold the views
                var view = (View)Activator.CreateInstance(type);
                var id = e.GetAttribute("id", AndroidNs);
                if (id.StartsWith("@+id/"))
                {
                    view.IdName = id.Substring(5);
                    view.Id = (int)ResourceType("Id").GetField(view.IdName).GetValue(null);
                }
                var text = e.GetAttribute("text", AndroidNs);
                if (view is TextView textView)
                    textView.Text = text.StartsWith("@string/") ? values["string/" + text.Substring(8)] : text;
                if (view is EditText editText)
                    editText.Password = e.GetAttribute("inputType", AndroidNs).Contains("Password");
                views.Add(view);
            }
            return views;
        }

        internal void Open(AlertDialog dialog) => RunOnUiThread(() => dialogs.Add(dialog));

        XmlDocument Load(string resource)
        {
            var doc = new XmlDocument();
            using (var stream = app.GetManifestResourceStream(resource))
                doc.Load(stream);
            return doc;
        }

        Type ResourceType(string kind) => app.GetTypes().First(t => t.Name == "Resource" && t.DeclaringType == null).GetNestedType(kind);

        string ResourceName(string kind, int id) => ResourceType(kind).GetFields().First(f => (int)f.GetValue(null) == id).Name;

        internal string Value(string kind, int id) => values[kind.ToLower() + "/" + ResourceName(kind, id)];

        #endregion

        #region Activities and intents

        internal void StartActivity(Intent intent)
        {
            var top = Top;
            if (intent.Action == Intent.ActionDelete)
            {
                // Unlike Android, where ACTION_DELETE opens a confirmation screen the person must
                // accept, this removes the package at once and resumes the top activity.
                Uninstall(intent.Data.ToString().Substring("package:".Length));
                Post(() => Top?.Resume());
            }
            else if (intent.Extras.Get(ConfirmAnswer) is Action<bool> answer)
            {
                dialogs.Add(new AlertDialog("Package installer", intent.Extras.GetString("package") + ": install this app?",
                    "Install", (s, e) => answer(true), "Cancel", (s, e) => answer(false)));
            }
            else if (intent.Component == null)
            {
                // Android throws ActivityNotFoundException when no activity handles an intent,
                // while this stub only prints a line and carries on.
                Print("no app here handles " + intent.Action);
            }
            else if (top?.GetType() == intent.Component
                     && intent.Component.GetCustomAttribute<ActivityAttribute>().LaunchMode == LaunchMode.SingleTop)
            {
                // Android pauses the top activity before OnNewIntent, but this stub has no pause
                // step and goes straight from OnNewIntent to OnResume.
                top.NewIntent(intent);
                top.Resume();
            }
            else
            {
                var activity = (Activity)Activator.CreateInstance(intent.Component);
                stack.Add(activity);
                // OnCreate always gets a null bundle here, as on Android only for a first start,
                // because this stub never saves or restores instance state.
                activity.Create();
                activity.Resume();
            }
        }

        internal void StartActivityForResult(Activity activity, Intent intent, int requestCode)
        {
            if (intent.Action != Android.Provider.Settings.ActionManageUnknownAppSources)
            {
                StartActivity(intent);
                return;
            }
            requests.Add(("install unknown apps from " + AppPackage, allow =>
            {
                if (allow)
                    Grant(InstallPermission);
                activity.ActivityResult(requestCode, allow ? Result.Ok : Result.Canceled, null);
                activity.Resume();
            }));
        }

        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Action<bool> answer = allow =>
            {
                if (allow)
                    Array.ForEach(permissions, Grant);
                activity.PermissionsResult(requestCode, permissions,
                    permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
            };
            if (permissions.All(Granted))
                Post(() => answer(true));
            else if (!requests.Any(r => r.Text.StartsWith("permission")))
                requests.Add(("permission " + string.Join(", ", permissions), answer)); // later ones are answered with it
        }

        internal void Finish(Activity activity)
        {
            stack.Remove(activity);
            Post(() =>
            {
                if (Top == null)
                    Print("the app is closed");
                else
                    Top.Resume();
            });
        }

        #endregion

        #region Packages and permissions

        // a PackageInstaller session is committed: an APK is a zip whose AndroidManifest.xml names its package
        internal void Commit(byte[] apk, IntentSender receiver)
        {
            string package, version;
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(apk)))
                {
                    var manifest = new XmlDocument();
                    // The manifest is read here as plain text XML. In a real APK it is compiled
                    // binary XML, and Android also verifies the signature, which this stub does
                    // not.
                    manifest.Load(zip.GetEntry("AndroidManifest.xml").Open());
                    package = manifest.DocumentElement.GetAttribute("package");
                    version = manifest.DocumentElement.GetAttribute("versionName", AndroidNs);
                }
                if (package == "")
                    throw new InvalidDataException("AndroidManifest.xml names no package");
            }
            catch (Exception e)
            {
                Send(receiver, PackageInstaller.StatusFailureInvalid, "INSTALL_PARSE_FAILED_NOT_APK: " + e.Message, null);
                return;
            }
            var confirm = new Intent("android.content.pm.action.CONFIRM_INSTALL");
            confirm.Extras.Put("package", package);
            confirm.Extras.Put(ConfirmAnswer, (Action<bool>)(yes =>
            {
                if (yes)
                    Install(package, version);
                Send(receiver, yes ? PackageInstaller.StatusSuccess : PackageInstaller.StatusFailureAborted,
                    yes ? "INSTALL_SUCCEEDED" : "INSTALL_FAILED_ABORTED: User rejected the install", null);
            }));
            Send(receiver, PackageInstaller.StatusPendingUserAction, null, confirm);
        }

        void Send(IntentSender receiver, int status, string message, Intent extraIntent)
        {
            var intent = new Intent(null, receiver.Intent.Component).SetAction(receiver.Intent.Action);
            intent.Extras.Put(PackageInstaller.ExtraStatus, status);
            intent.Extras.Put(PackageInstaller.ExtraStatusMessage, message);
            intent.Extras.Put(Intent.ExtraIntent, extraIntent);
            Post(() => StartActivity(intent));
        }

        string SystemFile(string name)
        {
            Directory.CreateDirectory(Path.Combine(Folder, "system"));
            return Path.Combine(Folder, "system", name);
        }

        List<string> Lines(string name) => File.Exists(SystemFile(name)) ? File.ReadAllLines(SystemFile(name)).ToList() : new List<string>();

        // packages.txt: one installed package a line, "NAME VERSION"
        public string InstalledVersion(string package) =>
            Lines("packages.txt").Where(l => l.StartsWith(package + " ")).Select(l => l.Substring(package.Length + 1)).FirstOrDefault();

        /// <summary>
        /// Any version replaces the recorded one, and only the version name is kept. Android
        /// compares version codes and by default refuses a downgrade or a package with a different
        /// signature.
        /// </summary>
        public void Install(string package, string version) =>
            File.WriteAllLines(SystemFile("packages.txt"), Lines("packages.txt").Where(l => !l.StartsWith(package + " ")).Append(package + " " + version));

        void Uninstall(string package) =>
            File.WriteAllLines(SystemFile("packages.txt"), Lines("packages.txt").Where(l => !l.StartsWith(package + " ")));

        internal bool Granted(string permission) => Lines("granted.txt").Contains(permission);

        void Grant(string permission) => File.WriteAllLines(SystemFile("granted.txt"), Lines("granted.txt").Append(permission).Distinct());

        #endregion
    }
}
