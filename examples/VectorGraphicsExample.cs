using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg;
using Valvavel.Core.Presentation.VectorGraphics.Dom.Svg.Rendering;
using Valvavel.Core.Presentation.VectorGraphics.Renderer.Gdi;

/// <summary>
/// VectorGraphics example: renders an SVG file to a PNG through GdiRenderer.
/// Arguments: vectorgraphics [input.svg] [output.png] (defaults: vectorgraphics/shapes.svg, shapes.png).
/// </summary>
public static class VectorGraphicsExample
{
    public static int Run(string[] args)
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        string input = args.Length > 1 ? args[1] : Path.Combine(baseDir, "vectorgraphics", "shapes.svg");
        // A relative output path resolves against the working directory, not the base directory
        // used for the input.
        string output = args.Length > 2 ? args[2] : "shapes.png";
        // Only the input is checked. A missing file returns 1 before any rendering.
        if (!File.Exists(input))
        {
            Console.Error.WriteLine("SVG file not found: " + input);
            return 1;
        }

        SvgDocument document = new SvgDocument(null);
        document.Load(input);
        using (GdiRenderer renderer = new GdiRenderer())
        {
            RenderingNode root = renderer.BuildTreeFromDOM(document);
            renderer.Render(root);
            // The raster image is used only inside the using block, while the renderer is still
            // alive.
            Bitmap bitmap = renderer.RasterImage;
            bitmap.Save(output, ImageFormat.Png);
            Console.WriteLine("Rendered {0} ({1}x{2} px) to {3}", Path.GetFileName(input), bitmap.Width, bitmap.Height, output);
        }
        return 0;
    }
}
