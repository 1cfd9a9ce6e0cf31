/*
 * Shape of the JSON reply that OpenClawGreen deserializes to get the package download URL, which
 * it reads from data.
 */
namespace OpenClawInstaller.Models
{
    internal class ConfigModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
        public long time { get; set; }
    }
}
