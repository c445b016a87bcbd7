/*
 * Renders a PDF from an XML body template, filled with values that are read from a model by
 * reflection. ExportTask finds Body.xml under the template type's folder and picks an output path
 * that overwrites nothing unless asked. It then runs Export on a worker thread, which turns each
 * template element into text lines and lays them out down successive pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Linq;
using ERP.Core.Models;
using ERP.Domain.Components.Exporter.FormatExporter;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace ERP.Domain.Components.Exporter.FormatExporter
{
    public class PdfExporter<T> where T : class
    {
        public ModelBase<T> DataSource { get; set; }

        public void Export(XElement body, string path)
        {
            var document = new PdfDocument();
            document.Options.CompressContentStreams = false;
            var font = new XFont("DejaVu Sans", 10, XFontStyle.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
            XGraphics graphics = null;
            double y = 0;
            foreach (var line in Lines(body, DataSource))
            {
                // A new page starts once y has passed the page height minus 40; lines are 14
                // points apart, starting from a top margin of 40.
                if (graphics == null || y > graphics.PageSize.Height - 40)
                {
                    graphics?.Dispose();
                    graphics = XGraphics.FromPdfPage(document.AddPage());
                    y = 40;
                }
                graphics.DrawString(line, font, XBrushes.Black, 40, y);
                y += 14;
            }
            graphics?.Dispose();
            document.Save(path);
        }

        /// <summary>
        /// Follows a dotted path one property at a time. Example: Entity.Customer.Name1 reads
        /// Entity, then Customer, then Name1; any null value or unknown name along the way yields
        /// null.
        /// </summary>
        public static object Read(object source, string path) =>
            path.Split('.').Aggregate(source, (value, name) => value?.GetType().GetProperty(name)?.GetValue(value));

        /// <summary>
        /// A Rows element repeats its children once per item of the collection named by its Source
        /// attribute, with that item as the new source. Any other element gives one line, with each
        /// {Path} placeholder replaced.
        /// </summary>
        private static IEnumerable<string> Lines(XElement element, object source) =>
            element.Elements().SelectMany(x => x.Name == "Rows"
                ? ((IEnumerable)Read(source, (string)x.Attribute("Source")) ?? Array.Empty<object>()).Cast<object>().SelectMany(item => Lines(x, item))
                : new[] { Regex.Replace(x.Value, @"\{([\w.]+)\}", m => Format(Read(source, m.Groups[1].Value))) });

        /// <summary>
        /// Dates print as yyyy-MM-dd, other values use the invariant culture, and null prints as an
        /// empty string.
        /// </summary>
        private static string Format(object value) =>
            value is DateTime date ? date.ToString("yyyy-MM-dd") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

namespace ERP.Domain.Components.Exporter
{
    public static class Exporter
    {
        public static async Task<string> ExportTask<T>(PdfExporter<T> exporter, PdfTemplateModel template, string outputFolder = null, string fileName = null,
            IProgress<int> progress = null, bool openFile = false, bool overwrite = false) where T : class
        {
            var type = template?.Entity?.TypeIdComboBoxItem.Name;
            var bodyPath = type == null ? null : Path.Combine(DynaAssetsManager.GetClientPdfTemplatesPath(), type, "Model", "Body.xml");
            // A missing template type or body file returns an empty string and writes nothing.
            if (!File.Exists(bodyPath))
            {
                return string.Empty;
            }

            var folder = outputFolder ?? AppSettings.GetValue<string>("Assets:ExportPath");
            Directory.CreateDirectory(folder);
            var name = fileName ?? $"{type}_{PdfExporter<T>.Read(exporter.DataSource, "Entity.Id")}";
            var path = Path.Combine(folder, name + ".pdf");
            // Example: if name.pdf exists, the loop tries name (1).pdf, then name (2).pdf, until
            // it finds a free name.
            for (var i = 1; !overwrite && File.Exists(path); i++)
            {
                path = Path.Combine(folder, $"{name} ({i}).pdf");
            }

            await Task.Run(() => exporter.Export(XElement.Load(bodyPath), path));
            progress?.Report(100);
            if (openFile)
            {
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            return path;
        }
    }
}
