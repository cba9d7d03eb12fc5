using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evvovio.Legacy.Settings
{
    /// <summary>
    /// The XML config files (SB, Kanzlei, Default) in the Config folder beside the Evvovio.ini.
    /// </summary>
    public interface IEvvovioConfig
    {
        string CurrentSB { get; set; }

        XElement GetElement(ConfigType configType, string xPath);

        T GetAttributeValue<T>(ConfigType configType, string xPath, string attributeName);

        Task PreloadAsync();
    }
}
