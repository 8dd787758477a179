// Stand-in for the Zalbevan host SDK's drawing: there is no device screen here, so BitmapBuilder
// records what is drawn and ToImage() returns that record.
namespace Zalbevan
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public class BitmapColor
    {
        public static readonly BitmapColor Black = new BitmapColor(0, 0, 0);

        public static readonly BitmapColor White = new BitmapColor(255, 255, 255);

        public BitmapColor(Int32 red, Int32 green, Int32 blue, Int32 alpha = 255)
        {
            this.R = red;
            this.G = green;
            this.B = blue;
            this.A = alpha;
        }

        public BitmapColor(BitmapColor color, Int32 alpha)
            : this(color.R, color.G, color.B, alpha)
        {
        }

        public Int32 R { get; }

        public Int32 G { get; }

        public Int32 B { get; }

        public Int32 A { get; }

        public override String ToString() => $"rgba({this.R},{this.G},{this.B},{this.A})";
    }

    public class BitmapImage
    {
        public BitmapImage(IEnumerable<String> drawn) => this.Drawn = drawn.ToList();

        public IReadOnlyList<String> Drawn { get; }

        public override String ToString() => String.Join(Environment.NewLine, this.Drawn);
    }

    public class BitmapBuilder : IDisposable
    {
        private readonly List<String> drawn = new List<String>();

        public void Clear(BitmapColor color) => this.drawn.Add($"clear {color}");

        public void DrawText(String text, BitmapColor color, Int32 fontSize, Int32 maxLines, Int32 padding) =>
            this.drawn.Add($"text \"{text}\" {color?.ToString() ?? "default"} size {fontSize}");

        public void DrawText(String text, Int32 x, Int32 y, Int32 width, Int32 height, BitmapColor color, Int32 fontSize, Int32 maxLines, Int32 padding) =>
            this.drawn.Add($"text \"{text}\" at {x},{y} {width}x{height} {color?.ToString() ?? "default"} size {fontSize}");

        public BitmapImage ToImage() => new BitmapImage(this.drawn);

        public void Dispose()
        {
        }
    }

    public static class EmbeddedResources
    {
        /// <summary>
        /// Reads an image resource of the calling assembly by the end of its name.
        /// </summary>
        public static BitmapImage ReadImage(String resourceName)
        {
            var assembly = Assembly.GetCallingAssembly();
            var fullName = assembly.GetManifestResourceNames().Single(name => name.EndsWith("." + resourceName) || name == resourceName);
            using var stream = assembly.GetManifestResourceStream(fullName);
            return new BitmapImage(new[] { $"image {resourceName} ({stream.Length} bytes)" });
        }
    }
}
