/*
 * Operating system platforms the library distinguishes.
 */
namespace CommunicationLibrary.Communication.Utils.OsUtil
{
    public enum Platforms
    {
        Windows,
        Linux,
        Mac,
    }
}
