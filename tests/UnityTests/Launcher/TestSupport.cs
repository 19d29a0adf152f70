using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

namespace UnityTests.Launcher
{
    [CollectionDefinition("player loop")]
    public class PlayerLoopCollection : ICollectionFixture<PlacedManagers> { }

    // The four managers with the data their prefabs hold, placed as examples/UnityPlayer places them before the game
    // starts (its PlaceManagers and Activate), with settings and saves in a temp HOME; all objects go at the end.
    public sealed class PlacedManagers : IDisposable
    {
        readonly string home = Path.Combine(Path.GetTempPath(), "launcher-home-" + Guid.NewGuid().ToString("N"));
        readonly string oldHome = Environment.GetEnvironmentVariable("HOME"), oldData = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");

        public PlacedManagers()
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", Path.Combine(home, "data"));
            Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
            PlayerLoopRunner.Reset();
            UnityPlayer.Activate(UnityPlayer.PlaceManagers());
        }

        public void Dispose()
        {
            // The launcher tests' remote settings go too, so a later boot reads none.
            Environment.SetEnvironmentVariable("UNITY_STANDIN_REMOTE_SETTINGS", null);
            RemoteSettings.ForceUpdate();
            PlayerLoopRunner.RunFrame(0.02f);
            PlayerLoopRunner.Reset();
            Environment.SetEnvironmentVariable("HOME", oldHome);
            Environment.SetEnvironmentVariable("UNITY_STANDIN_DATA", oldData);
            try { Directory.Delete(home, true); } catch (IOException) { }
        }
    }

    static class Loop
    {
        // Runs player-loop frames until the condition holds (false after the time limit).
        public static bool RunUntil(Func<bool> done, int milliseconds = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!done())
            {
                if (DateTime.UtcNow > end) return false;
                PlayerLoopRunner.RunFrame(0.02f);
                Thread.Sleep(2);
            }
            return true;
        }

        public static void Set(object target, string name, object value)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            var type = target as Type ?? target.GetType();
            type.GetField(name, all).SetValue(target is Type ? null : target, value);
        }

        // Reads a (possibly non-public) property or field of the parts' internal types.
        public static object Get(object target, string name)
        {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var type = target as Type ?? target.GetType();
            var instance = target is Type ? null : target;
            for (var t = type; t != null; t = t.BaseType)
            {
                if (t.GetProperty(name, all) is PropertyInfo p) return p.GetValue(instance);
                if (t.GetField(name, all) is FieldInfo f) return f.GetValue(instance);
            }
            throw new MissingMemberException(type.Name, name);
        }
    }

    // Serves the files under a folder on 127.0.0.1 and records the paths asked for.
    sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Root = Path.Combine(Path.GetTempPath(), "launcher-" + Guid.NewGuid().ToString("N"));
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public string Url { get; }

        public FileServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Write(string path, string text) => Write(path, System.Text.Encoding.UTF8.GetBytes(text));
        public void Write(string path, byte[] data)
        {
            var full = Path.Combine(Root, path);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllBytes(full, data);
        }

        // A PNG header (signature and IHDR) of the given size; enough for the stand-in's LoadImage.
        public static byte[] Png(int width, int height)
        {
            var b = new byte[33];
            new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52 }.CopyTo(b, 0);
            b[16] = (byte)(width >> 24); b[17] = (byte)(width >> 16); b[18] = (byte)(width >> 8); b[19] = (byte)width;
            b[20] = (byte)(height >> 24); b[21] = (byte)(height >> 16); b[22] = (byte)(height >> 8); b[23] = (byte)height;
            return b;
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch { return; }
                var path = ctx.Request.Url.AbsolutePath;
                Requests.Enqueue(path);
                var file = Path.Combine(Root, Uri.UnescapeDataString(path).TrimStart('/'));
                try
                {
                    if (File.Exists(file))
                    {
                        var data = File.ReadAllBytes(file);
                        ctx.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else ctx.Response.StatusCode = 404;
                    ctx.Response.Close();
                }
                // Disposed while a request was open: the test is over, so the answer is dropped.
                catch (Exception) when (!listener.IsListening) { return; }
            }
        }

        public void Dispose()
        {
            listener.Close();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
