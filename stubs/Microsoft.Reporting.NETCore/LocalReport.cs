// Stand-in for the report renderer Microsoft.Reporting.NETCore, which is not served here. It
// checks the parameters against those the .rdlc declares and renders their values as text lines
// of a one-page PDF; there is no layout engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Reporting.NETCore
{
    public class ReportParameter
    {
        public ReportParameter(string name, string value, bool visible)
        {
            Name = name;
            Value = value;
            Visible = visible;
        }

        public string Name { get; }
        public string Value { get; }
        public bool Visible { get; }
    }

    public class LocalReport
    {
        private readonly List<ReportParameter> parameters = new List<ReportParameter>();

        public string ReportPath { get; set; }

        /// <summary>A parameter the report does not declare is an error.</summary>
        public void SetParameters(IEnumerable<ReportParameter> reportParameters)
        {
            var declared = XDocument.Load(ReportPath).Descendants()
                .Where(e => e.Name.LocalName == "ReportParameter")
                .Select(e => (string)e.Attribute("Name")).ToHashSet();
            foreach (var parameter in reportParameters)
            {
                if (!declared.Contains(parameter.Name))
                    throw new InvalidOperationException("The report parameter '" + parameter.Name + "' is not declared in " + ReportPath);
                parameters.RemoveAll(p => p.Name == parameter.Name);
                parameters.Add(parameter);
            }
        }

        public byte[] Render(string format)
        {
            // Only PDF is accepted here; Microsoft.Reporting also renders formats such as Excel,
            // Word and images.
            if (format != "PDF") throw new NotSupportedException("Only PDF is rendered: " + format);
            var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL");
            // Unlike the library, which lays out the .rdlc body, this stub writes each visible
            // parameter's value as one unwrapped Helvetica line, with anything in angle brackets
            // removed, on a single page. Lines past the page bottom are not shown.
            foreach (var parameter in parameters.Where(p => p.Visible))
            {
                var line = Regex.Replace(parameter.Value ?? "", "<[^>]*>", "");
                text.Append(" (").Append(line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
