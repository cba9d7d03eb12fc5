namespace SeldaRen.Bootstrap;

/// <summary>
/// Entry point of the test program: runs the bootstrap as 021's Program.Main does (without its
/// splash screen and log file), or with "--fake-server" the FakeServer.
/// </summary>
public static class BootstrapHost
{
    public static async Task<int> Main(string[] args)
    {
        if (args.FirstOrDefault() == "--fake-server")
        {
            return await FakeServer.RunAsync(args).ConfigureAwait(false);
        }

        var bootstrapper = BootstrapFactory.CreateBootstrap();
        if (!bootstrapper.Init())
        {
            return -1;
        }

        await bootstrapper.RunAsync().ConfigureAwait(false);
        return Environment.ExitCode;
    }
}
