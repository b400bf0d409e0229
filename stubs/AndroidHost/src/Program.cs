// The launcher: AndroidHost [app assembly name or path, default TraceApp.Droid] [--data <uri>]
// [--exit-after <seconds>]. Loads the app, starts it as Android does, prints each dialog the app shows and
// answers the oldest one with each line read from stdin; ends when stdin closes, at the timeout, or when the
// app's last activity finishes.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string app = "TraceApp.Droid", data = null;
            double exitAfter = -1;
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    data = args[++i];
                }
                else if (args[i] == "--exit-after" && i + 1 < args.Length)
                {
                    exitAfter = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    app = args[i];
                }
            }

            var assembly = Load(app);
            Dialogs.Requested += (s, request) => Console.WriteLine("[DIALOG] " + request);
            var device = AndroidDevice.Launch(assembly, data);
            var done = new ManualResetEventSlim(device.HasExited);
            device.Exited += (s, e) => done.Set();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    var pending = Dialogs.Pending;
                    if (pending.Count == 0)
                    {
                        Console.WriteLine("[DIALOG] none to answer");
                        continue;
                    }
                    pending[0].Answer(line.Length == 0 ? null : line);
                }
                done.Set();
            }) { IsBackground = true };
            reader.Start();
            done.Wait(exitAfter < 0 ? Timeout.InfiniteTimeSpan : TimeSpan.FromSeconds(exitAfter));
            if (!device.HasExited)
            {
                device.Stop();
            }
            return 0;
        }

        // By path, or by name from this folder or the current one; its dependencies, native ones too, come
        // from its folder.
        private static Assembly Load(string app)
        {
            var path = File.Exists(app) ? Path.GetFullPath(app) : null;
            foreach (var folder in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                var candidate = Path.Combine(folder, app + ".dll");
                if (path == null && File.Exists(candidate))
                {
                    path = candidate;
                }
            }
            if (path == null)
            {
                return Assembly.Load(new AssemblyName(app));
            }
            var resolver = new AssemblyDependencyResolver(path);
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                var found = resolver.ResolveAssemblyToPath(name);
                var local = Path.Combine(Path.GetDirectoryName(path), name.Name + ".dll");
                found ??= File.Exists(local) ? local : null;
                return found == null ? null : context.LoadFromAssemblyPath(found);
            };
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) =>
            {
                var found = resolver.ResolveUnmanagedDllToPath(name);
                return found == null ? IntPtr.Zero : NativeLibrary.Load(found);
            };
            return AssemblyLoadContext.Default.LoadFromAssemblyPath(path);
        }
    }
}
