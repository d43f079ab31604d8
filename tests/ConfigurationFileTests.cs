using System.IO;
using System.Text;
using bioPDF.Configuration;
using Xunit;

public class ConfigurationFileTests
{
    /// <summary>
    /// Writes with one encoding and reads with another. The file goes once Load has read it, as the
    /// values stay in memory.
    /// </summary>
    private static ConfigurationFile Load(string text, Encoding written, Encoding read)
    {
        var file = Path.GetTempFileName();
        File.WriteAllText(file, text, written);
        var config = new ConfigurationFile { FileName = file, Encoding = read };
        config.Load();
        File.Delete(file);
        return config;
    }

    [Fact]
    public void SectionsKeysAndDefaults()
    {
        // [job] reopens [Job], and DocumentName keeps its inner '=' and spaces.
        var config = Load("L1=top\n[Job]\nDocumentName=Report = final\n[Other]\nL1=other\n[job]\nUser=me", new UTF8Encoding(false), null);

        Assert.Equal("top", config.ReadSetting(null, "l1", "-"));
        Assert.Equal("other", config.ReadSetting("OTHER", "L1", "-"));
        Assert.Equal("Report = final", config.ReadSetting("JOB", "documentname", "-"));
        Assert.Equal("me", config.ReadSetting("Job", "User", "-"));
        Assert.Equal("-", config.ReadSetting("Job", "L1", "-"));
        Assert.Equal("-", config.ReadSetting(null, "User", "-"));
        Assert.Equal("-", config.ReadSetting("Missing", "L1", "-"));
    }

    [Fact]
    public void ReadsUtf8UnlessAnEncodingIsSet()
    {
        Assert.Equal("Übersicht", Load("[Job]\nDocumentName=Übersicht", new UTF8Encoding(false), null).ReadSetting("Job", "DocumentName", "-"));
        // The text is UTF-16 here, so Encoding is set to match.
        Assert.Equal("Schließen", Load("L324=Schließen", Encoding.Unicode, Encoding.Unicode).ReadSetting(null, "L324", "-"));
    }
}
