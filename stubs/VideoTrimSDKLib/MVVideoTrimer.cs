// Stand-in for the vendor's video trimmer SDK engine object, which can't be had: a plain class
// that answers the IMVVideoTrimer calls from this assembly and this machine.
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

namespace VideoTrimSDKLib
{
    public class MVVideoTrimer : IMVVideoTrimer
    {
        public void GetAppVersionInfo(out string verStr, out string verStrNoAlpha)
        {
            verStr = typeof(MVVideoTrimer).Assembly
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;
            verStrNoAlpha = verStr.Split('-')[0];
        }

        public void GetLoginUrl(ref string loginUrl)
        {
            loginUrl = "/app/login?client=desktop";
        }

        public void GetHardwareID(ref string hardwareID)
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            hardwareID = adapter == null ? "" : adapter.GetPhysicalAddress().ToString();
        }
    }
}
