using System.IO;
using System.Net;
using System.Threading;
using Xunit;

/// <summary>
/// One stand-in controller (stubs/LecController) for every test that needs it, on loopback with
/// the ports of its shipped settings.
/// </summary>
public class ControllerFixture
{
    public ControllerFixture()
    {
        new Controller(File.ReadAllText("AdminConfig.xml"), IPAddress.Loopback).Start();
    }
}

[CollectionDefinition("controller")]
public class ControllerCollection : ICollectionFixture<ControllerFixture>
{
}
