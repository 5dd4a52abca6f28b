// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Content): loads images, .spritefont descriptions and placeholder .fx files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
        public ContentLoadException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ContentManager : IDisposable
    {
        private static readonly string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif" };
        private readonly Game game;
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public string RootDirectory { get; set; } = "";

        internal ContentManager(Game game) { this.game = game; }

        public virtual T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            object asset;
            if (loaded.TryGetValue(key, out asset)) return (T)asset;
            // Looks for source files (images, .spritefont and .fx) instead of the compiled .xnb
            // files that XNA reads, and the contents of an .fx file are never read.
            string file = Find(assetName, key, typeof(T) == typeof(Texture2D) ? imageExtensions : typeof(T) == typeof(SpriteFont) ? new[] { ".spritefont" } : new[] { ".fx" });
            try
            {
                if (typeof(T) == typeof(Texture2D)) using (Stream s = File.OpenRead(file)) asset = Texture2D.FromStream(game.GraphicsDevice, s);
                else if (typeof(T) == typeof(SpriteFont)) asset = new SpriteFont(file);
                else if (typeof(T) == typeof(Effect)) asset = new Effect(game.GraphicsDevice);
                else throw new NotSupportedException("The stand-in reads no assets of type " + typeof(T).Name + ".");
            }
            catch (Exception e) { throw new ContentLoadException("Error loading \"" + assetName + "\". " + e.Message, e); }
            if (asset is GraphicsResource) ((GraphicsResource)asset).Name = key;
            loaded[key] = asset;
            return (T)asset;
        }

        // Finds <RootDirectory>/<asset><ext>, matching each path part case-insensitively as Windows does.
        private string Find(string assetName, string key, params string[] extensions)
        {
            string dir = string.IsNullOrEmpty(RootDirectory) ? "." : RootDirectory;
            string[] parts = key.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length && dir != null; i++)
            {
                string[] names = i < parts.Length - 1 ? new[] { parts[i] } : extensions.Select(e => parts[i] + e).ToArray();
                string[] entries = Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir) : new string[0];
                dir = names.Select(n => entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e), n, StringComparison.OrdinalIgnoreCase)))
                    .FirstOrDefault(e => e != null);
            }
            if (dir == null || !File.Exists(dir)) throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
            return dir;
        }

        public virtual void Unload()
        {
            foreach (IDisposable d in loaded.Values.OfType<IDisposable>()) d.Dispose();
            loaded.Clear();
        }

        public void Dispose() { Unload(); }
    }
}
