// Stand-in for the XNA Framework 3.1: the content manager, reading placeholder files beside the program.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    /// <summary>
    /// Loads asset "a\b" from the file &lt;program folder&gt;/&lt;root&gt;/a/b.&lt;extension of the requested type&gt;,
    /// once per asset name until Unload.
    /// </summary>
    public class ContentManager
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        /// <summary>
        /// Accepts a null service provider, unlike XNA, which throws ArgumentNullException here.
        /// With no provider, Device is null, so textures and effects are built with a null device.
        /// </summary>
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public string RootDirectory { get; set; }
        public IServiceProvider ServiceProvider { get; private set; }

        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = Read(typeof(T), assetName);
                loaded[assetName] = asset;
            }
            return (T)asset;
        }

        /// <summary>
        /// Only empties the cache. XNA's Unload also disposes every loaded asset, but here nothing
        /// is disposed, and the next Load of the same name reads a new object.
        /// </summary>
        public virtual void Unload() { loaded.Clear(); }

        GraphicsDevice Device
        {
            get
            {
                IGraphicsDeviceService service = ServiceProvider == null ? null :
                    (IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService));
                return service == null ? null : service.GraphicsDevice;
            }
        }

        object Read(Type type, string assetName)
        {
            // XNA loads every asset type from a compiled .xnb file. This stub instead picks a raw
            // file by the requested type. Any type other than these six throws
            // ContentLoadException, even one that XNA could read with a content type reader.
            string extension = type == typeof(Texture2D) ? ".png" : type == typeof(SoundEffect) || type == typeof(Song) ? ".wav" :
                type == typeof(SpriteFont) ? ".spritefont" : type == typeof(Effect) ? ".fx" : type == typeof(Model) ? ".model" : null;
            if (extension == null)
                throw new ContentLoadException("The stand-in cannot load a " + type.Name + ": " + assetName);

            string file = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName.Replace('\\', '/') + extension);
            if (!File.Exists(file))
                throw new ContentLoadException("File not found: " + file);

            if (type == typeof(Texture2D)) return new Texture2D(Device, assetName);
            if (type == typeof(SoundEffect)) return new SoundEffect(assetName, WaveDuration(file));
            if (type == typeof(Song)) return new Song(assetName, WaveDuration(file));
            if (type == typeof(Effect)) return new Effect(Device, assetName);
            if (type == typeof(Model)) return new Model(assetName, ReadTag(file));

            XElement font = XDocument.Load(file).Root;
            XElement spacing = font.Descendants("Spacing").FirstOrDefault();
            return new SpriteFont(float.Parse(font.Descendants("Size").First().Value, CultureInfo.InvariantCulture),
                spacing == null ? 0 : float.Parse(spacing.Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A WAV file's length: the size of its data chunk over the byte rate of its fmt chunk.
        /// </summary>
        static TimeSpan WaveDuration(string file)
        {
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                reader.BaseStream.Position = 12;
                int byteRate = 0;
                while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
                {
                    string id = new string(reader.ReadChars(4));
                    int size = reader.ReadInt32();
                    long next = reader.BaseStream.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        reader.BaseStream.Position += 8;
                        byteRate = reader.ReadInt32();
                    }
                    else if (id == "data")
                        return TimeSpan.FromSeconds((double)size / byteRate);
                    reader.BaseStream.Position = next;
                }
            }
            throw new ContentLoadException("No data chunk in " + file);
        }

        /// <summary>
        /// A model file's tag: null when only comments, else read by the ContentTypeReader named by its first token.
        /// </summary>
        object ReadTag(string file)
        {
            List<string> tokens = new List<string>();
            foreach (string line in File.ReadAllLines(file))
            {
                int comment = line.IndexOf('#');
                tokens.AddRange((comment < 0 ? line : line.Substring(0, comment)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
            }
            if (tokens.Count == 0)
                return null;

            Type readerType = FindType(tokens[0]);
            if (readerType == null)
                throw new ContentLoadException("No content reader " + tokens[0] + " for " + file);
            ContentTypeReader reader = (ContentTypeReader)Activator.CreateInstance(readerType);
            return reader.ReadAsset(new ContentReader(tokens.Skip(1)));
        }

        /// <summary>
        /// A type by full name, in the loaded assemblies or the ones they reference.
        /// </summary>
        static Type FindType(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            foreach (Assembly assembly in assemblies)
                if (assembly.GetType(name) != null)
                    return assembly.GetType(name);
            foreach (AssemblyName reference in assemblies.SelectMany(a => a.GetReferencedAssemblies()))
            {
                Type type;
                try { type = Assembly.Load(reference).GetType(name); }
                catch (IOException) { continue; }
                if (type != null)
                    return type;
            }
            return null;
        }
    }

    /// <summary>
    /// Reads a model file's data, one whitespace-separated token at a time.
    /// </summary>
    public class ContentReader
    {
        readonly Queue<string> tokens;

        /// <summary>
        /// XNA's ContentReader is a BinaryReader over an .xnb stream. This one reads text tokens,
        /// so ReadString returns a single word without spaces, and each number is parsed from its
        /// text with the invariant culture.
        /// </summary>
        internal ContentReader(IEnumerable<string> tokens)
        {
            this.tokens = new Queue<string>(tokens);
        }

        public string ReadString() { return tokens.Dequeue(); }
        public int ReadInt32() { return int.Parse(tokens.Dequeue(), CultureInfo.InvariantCulture); }
        public float ReadSingle() { return float.Parse(tokens.Dequeue(), CultureInfo.InvariantCulture); }

        /// <summary>16 floats, row by row: M11 M12 ... M44.</summary>
        public Matrix ReadMatrix()
        {
            float[] m = new float[16];
            for (int i = 0; i < 16; i++)
                m[i] = ReadSingle();
            return new Matrix(m[0], m[1], m[2], m[3], m[4], m[5], m[6], m[7],
                m[8], m[9], m[10], m[11], m[12], m[13], m[14], m[15]);
        }
    }

    /// <summary>
    /// Reads one type of content from a ContentReader.
    /// </summary>
    public abstract class ContentTypeReader
    {
        internal abstract object ReadAsset(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        internal override object ReadAsset(ContentReader input) { return Read(input, default(T)); }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }
}
