// Stand-in for the vendor's video trimmer SDK interface, which can't be had: only the members
// that the program's dialogs call.
namespace VideoTrimSDKLib
{
    public interface IMVVideoTrimer
    {
        /// <summary>
        /// The full version, and the version without its pre-release tag.
        /// </summary>
        void GetAppVersionInfo(out string verStr, out string verStrNoAlpha);

        /// <summary>
        /// The account login path, with a query string, to be put behind the account host.
        /// </summary>
        void GetLoginUrl(ref string loginUrl);

        /// <summary>
        /// The machine's hardware ID.
        /// </summary>
        void GetHardwareID(ref string hardwareID);
    }
}
