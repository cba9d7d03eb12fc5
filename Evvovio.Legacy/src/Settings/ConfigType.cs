using System;

namespace Evvovio.Legacy.Settings
{
    /// <summary>
    /// The config files to look in, in the order SB, Kanzlei, Default.
    /// </summary>
    [Flags]
    public enum ConfigType
    {
        SB = 1,
        Kanzlei = 2,
        Default = 4,
        MachineUser = SB | Kanzlei | Default,
    }
}
