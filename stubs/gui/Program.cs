// Stand-in for the PDF printer's own gui.exe, a host program that is not part of this project.
// It only records the arguments it was given as one line of gui.log in its own folder, then
// exits 0.
using System;
using System.IO;
using System.Reflection;

static class Program
{
    static int Main(string[] args)
    {
        var log = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "gui.log");
        File.AppendAllText(log, string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
