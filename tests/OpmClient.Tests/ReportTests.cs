/*
 * Checks that KeyReport.rdlc declares each parameter the key print sets; parameters declared but
 * never set do not fail the test.
 */
using System.Xml.Linq;
using Xunit;

namespace OpmClient.Tests;

public class ReportTests
{
    [Fact]
    public void KeyReportDeclaresEveryParameterPrintSets()
    {
        var report = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "reports", "KeyReport.rdlc"));
        // Elements are matched by local name, whatever the report's XML namespace.
        var declared = report.Descendants().Where(e => e.Name.LocalName == "ReportParameter").Select(e => (string)e.Attribute("Name"));

        var printed = new[] { "KeyHeaderValue", "KeyInfoLineValue1", "KeyInfoLineValue2" }
            .Concat(Enumerable.Range(1, 30).Select(i => "OptionValue" + i));
        Assert.Empty(printed.Except(declared));
    }
}
