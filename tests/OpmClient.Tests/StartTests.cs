/*
 * Checks that App.xaml's StartupUri names a compiled BAML resource in OpmClient.dll, by turning
 * the URI into the resource key WPF stores in OpmClient.g.resources.
 */
using System.Resources;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace OpmClient.Tests;

public class StartTests
{
    [Fact]
    public void StartupUriNamesTheWindowsBamlInTheAssembly()
    {
        var startupUri = (string)XDocument.Load(Path.Combine(AppContext.BaseDirectory, "App.xaml")).Root.Attribute("StartupUri");
        // With no BAML for App, WPF resolves a relative StartupUri against the assembly's root.
        var part = new Uri(new Uri("http://root/"), startupUri).AbsolutePath.TrimStart('/').ToLowerInvariant();
        // Resource keys in g.resources are lower-case paths with no leading slash and a .baml
        // extension, hence the trim, lowercasing and extension change.
        var baml = Path.ChangeExtension(part, ".baml");

        var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "OpmClient.dll"));
        using var reader = new ResourceReader(assembly.GetManifestResourceStream("OpmClient.g.resources"));
        Assert.Contains(baml, reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key));
    }
}
