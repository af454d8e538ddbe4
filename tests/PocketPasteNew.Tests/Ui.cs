using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PocketPasteNew;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PocketPasteNew.Tests
{
    /// <summary>Reaches the program's private parts and drives it as the tray would.</summary>
    static class Ui
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        public static readonly ResourceManager Strings = new ResourceManager("PocketPasteNew.strings", typeof(Form1).Assembly);

        static Ui()
        {
            // Windows always has this key; SettingsDialog writes to it on every start.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
        }

        public static object Get(object o, string name)
        {
            return o.GetType().GetField(name, All).GetValue(o);
        }

        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, All).SetValue(o, value);
        }

        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                foreach (MethodInfo m in o.GetType().GetMethods(All))
                    if (m.Name == name && m.GetParameters().Length == args.Length)
                        return m.Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            throw new MissingMethodException(name);
        }

        public static string Text(string key, params object[] args)
        {
            return string.Format(Strings.GetString(key), args);
        }

        /// <summary>A new device folder (created when docked is true), with \My Documents.</summary>
        public static string Device(bool docked = true)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pp-device-" + Guid.NewGuid().ToString("N"));
            if (docked)
                Directory.CreateDirectory(Path.Combine(dir, "My Documents"));
            return dir;
        }

        /// <summary>Starts the program on a device folder; waits for it to connect when the folder exists.</summary>
        public static Form1 Start(string device)
        {
            Environment.SetEnvironmentVariable("DEVICE_ROOT", device);
            Form1 f = new Form1();
            if (Directory.Exists(device))
                Assert.True(Pump(() => Connected(f)), "the device did not connect");
            return f;
        }

        public static bool Connected(Form1 f)
        {
            return (bool)Call(f, "IsConnected");
        }

        /// <summary>Runs the message loop until the condition holds, at most five seconds.</summary>
        public static bool Pump(Func<bool> until)
        {
            for (int i = 0; i < 250; i++)
            {
                Application.DoEvents();
                if (until())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public static string Tip(Form1 f)
        {
            return ((NotifyIcon)Get(f, "notifyIcon1")).Text;
        }

        public static MenuItem PasteAs(Form1 f)
        {
            Call(f, "updateContextMenu");
            return (MenuItem)Get(f, "menuItemPasteAs");
        }

        /// <summary>The first item, at any depth, whose text ends with the given text.</summary>
        public static MenuItem Find(Menu m, string text)
        {
            foreach (MenuItem i in m.MenuItems)
            {
                if (i.Text.EndsWith(text))
                    return i;
                MenuItem found = Find(i, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>Runs an action on a thread of its own, as Exit ends that thread's message loop.</summary>
        public static void OnOwnThread(ThreadStart a)
        {
            Exception error = null;
            Thread t = new Thread(() => { try { a(); } catch (Exception e) { error = e; } });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            if (error != null)
                throw error;
        }
    }
}
