/*
 * Settings that Config saves as JSON: the update-check flag, client version and client type.
 */
namespace TerrariaRusUpdate
{
    public class UpdateConfig
    {
        public bool checkUpdate;
        public string clientVersion;
        public string clientType;
    }
}
