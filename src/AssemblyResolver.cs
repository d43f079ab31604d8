using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;

internal static class AssemblyResolver
{
    private static Object syncRoot;
    private static Dictionary<string, bool> failedAssemblies;
    private static Dictionary<string, string> assemblyResources;
    private static Dictionary<string, string> symbolResources;
    private static Int32 registered;

    static AssemblyResolver()
    {
        syncRoot = new Object();
        failedAssemblies = new Dictionary<string, bool>();
        assemblyResources = new Dictionary<string, string> ();
        symbolResources = new Dictionary<string, string>();
        assemblyResources.Add(StringTable.el(-1100835634), StringTable.el(-1100835606));
		assemblyResources.Add(StringTable.el(-1100835687), StringTable.el(-1100835669));
		assemblyResources.Add(StringTable.el(-1100835764), StringTable.el(-1100835734));
	}

    private static string GetCultureName(CultureInfo culture)
    {
        if (culture == null)
        {
            return String.Empty;
        }
        return culture.Name;
    }
    private static Assembly FindLoadedAssembly(AssemblyName assemblyName)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            AssemblyName name = assembly.GetName();
            if (String.Equals(name.Name, assemblyName.Name, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(GetCultureName(name.CultureInfo), GetCultureName(assemblyName.CultureInfo), StringComparison.InvariantCultureIgnoreCase) == true)
            {
                return assembly;
            }
        }
        return null;
    }

    private static void CopyTo(Stream input, Stream output)
    {
        byte[] buffer = new byte[0x14000];
        int bytesRead;
        while ((bytesRead = input.Read(buffer, 0, buffer.Length)) != 0)
        {
            output.Write(buffer, 0, bytesRead);
        }
    }
	
	private static Stream LoadStream(string name)
    {
		Assembly assembly = Assembly.GetExecutingAssembly();
		if (name.EndsWith(".compressed"))
		{
			using (Stream stream = assembly.GetManifestResourceStream(name))
			using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
			{
				MemoryStream memStream = new MemoryStream();
				CopyTo(deflateStream, memStream);	
				memStream.Position = 0;
				return memStream;
			}
		}
		return assembly.GetManifestResourceStream(name);
    }

    private static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
		String resourceFilePath;
        if (resourceNames.TryGetValue(name, out resourceFilePath)) return LoadStream(resourceFilePath);
        return null;
    }

    private static byte[] ReadStream(Stream stream)
    {
        byte[] data = new byte[stream.Length];
        stream.Read(data, 0, data.Length);
        return data;
    }

    private static Assembly ReadFromEmbeddedResources(Dictionary<String, String> resourceNames, Dictionary<string, string> sateliteNames, AssemblyName requestedAssembly)
    {
        string name = requestedAssembly.Name.ToLowerInvariant();
        if (requestedAssembly.CultureInfo != null && String.IsNullOrEmpty(requestedAssembly.CultureInfo.Name) == false)
        {
            name = requestedAssembly.CultureInfo.Name + "." + name;
        }

		byte[] data;
        using (Stream stream = LoadStream(resourceNames, name))
		{
			if (stream == null)
			{
			   return null;
			}
            data = ReadStream(stream);
		}
        using (Stream stream = LoadStream(sateliteNames, name))
		{
		   if (stream != null)
		   {
			  byte[] pdbData = ReadStream(stream);
			  return System.Reflection.Assembly.Load(data, pdbData);
		   }
		}
		
        return System.Reflection.Assembly.Load(data);
    }

    public static Assembly OnAssemblyResolve(Object sender, ResolveEventArgs args)
    {
        lock(syncRoot)
        {
            if (failedAssemblies.ContainsKey(args.Name) == true)
            {
                return null;
            }
        }

        AssemblyName requestedAssembly = new AssemblyName(args.Name);
        Assembly assembly = FindLoadedAssembly(requestedAssembly);
        if (assembly != null)
        {
            return assembly;
        }
        assembly = ReadFromEmbeddedResources(assemblyResources, symbolResources, requestedAssembly);
        if (assembly == null)
        {
            lock(syncRoot)
            {
                failedAssemblies[args.Name] = true;
            }
            if ((requestedAssembly.Flags & AssemblyNameFlags.Retargetable) != 0)
            {
                assembly = System.Reflection.Assembly.Load(requestedAssembly);
            }
        }
        return assembly;
    }

    public static void Register()
    {
        if (System.Threading.Interlocked.Exchange(ref registered, 1) != 0) return;
        AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;
    }
}
