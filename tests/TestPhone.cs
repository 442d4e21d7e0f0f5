using StandIn;
using StandIn.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace elraLor.Tests;

// The stand-in phone with the app, against a stand-in server of its own; a restart turns the
// phone on again with the same storage.
public sealed class TestPhone : IDisposable
{
    readonly string _storage = Directory.CreateTempSubdirectory("phone").FullName;
    readonly string _serverStorage = Directory.CreateTempSubdirectory("server").FullName;
    public StandInServer Server { get; private set; }
    public Device Device { get; private set; }
    public string Screen => Device.Screen();

    public TestPhone(bool start = true)
    {
        Server = StartServer("http://127.0.0.1:0");
        Environment.SetEnvironmentVariable("GENERIC_SERVICE_URL", Server.Url);
        if (start) Restart();
    }

    // The server stopped and started again on its address, with what it kept.
    public void RestartServer()
    {
        Server.App.StopAsync().Wait();
        Server = StartServer(Server.Url);
    }

    StandInServer StartServer(string url) => StandInServer.Start(url, Path.Combine(AppContext.BaseDirectory, "data.json"), _serverStorage);

    public void Restart(bool online = true) => Device = Device.Start(_storage, typeof(MainApplication).Assembly, online);

    public void EnterCode(string code)
    {
        Device.Type("txtPass", code);
        Device.Tap("button1");
    }

    public void SignIn(string code, string user, string password, bool remember = false)
    {
        EnterCode(code);
        Device.Type("txtUser", user);
        Device.Type("txtPass", password);
        if (remember) Device.Tap("checkBox2");
        Device.Tap("button1");
    }

    public void Dispose()
    {
        Server.App.StopAsync().Wait();
        Directory.Delete(_storage, true);
        Directory.Delete(_serverStorage, true);
    }
}
