using System;
using System.IO;

/// <summary>
/// Points Mono's registry at a copy of the registry stand-in (stubs/registry) before the first
/// registry call of the test run.
/// </summary>
static class TestRegistry
{
    static TestRegistry()
    {
        string strDir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(strDir, "stubs/registry")))
            strDir = Path.GetDirectoryName(strDir.TrimEnd('/'));
        string strCopy = Path.Combine(Path.GetTempPath(), "lecregistry-" + Guid.NewGuid());
        Copy(Path.Combine(strDir, "stubs/registry/LocalMachine"), Path.Combine(strCopy, "LocalMachine"));
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", strCopy);
    }

    static void Copy(string pstrFrom, string pstrTo)
    {
        Directory.CreateDirectory(pstrTo);
        foreach (string strFile in Directory.GetFiles(pstrFrom))
            File.Copy(strFile, Path.Combine(pstrTo, Path.GetFileName(strFile)));
        foreach (string strSub in Directory.GetDirectories(pstrFrom))
            Copy(strSub, Path.Combine(pstrTo, Path.GetFileName(strSub)));
    }

    public static void Use()
    {
    }
}
