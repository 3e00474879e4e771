/*
 * Keeps the updater's settings in a JSON file in the working directory. Load must run after
 * UpdateForm.instance exists, because a missing file makes it ask the form about automatic updates
 * instead of reading anything.
 */
using Newtonsoft.Json;
using System.IO;

namespace TerrariaRusUpdate
{
    public static class Config
    {
        public static string updateConfigFile = "TerrariaRus.config";
        public static UpdateConfig c;

        public static void Load()
        {
            // c starts as a default instance, so the missing-file branch still leaves an object to
            // fill in.
            c = new UpdateConfig();

            if (File.Exists(updateConfigFile))
            {
                c = JsonConvert.DeserializeObject<UpdateConfig>(File.ReadAllText(updateConfigFile));
            }
            else
            {
                UpdateForm.instance.AskAutoUpdate();
            }
        }
        public static void Save()
        {
            string s = JsonConvert.SerializeObject(c);
            File.WriteAllText(updateConfigFile, s);
        }
    }
}
