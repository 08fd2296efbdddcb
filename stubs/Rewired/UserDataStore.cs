// Stand-in for the controller input library's saved-mapping store (Rewired.Data.UserDataStore_File): keeps the
// mappings file in the given folder: Save writes each player's joystick maps (under the joystick's device GUID,
// category and layout) with the elements mapped to actions; Load reads the file and applies nothing.
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Rewired
{
    public abstract partial class UserDataStore : MonoBehaviour
    {
        public abstract void Save();
        public abstract void Load();
    }
}

namespace Rewired.Data
{
    public partial class UserDataStore_File : UserDataStore
    {
        public string directory;
        public string fileName;
        public bool isEnabled;

        private void Awake() => ReInput.userDataStore = this;

        private string FilePath => Path.Combine(directory ?? "", fileName ?? "");

        public override void Save()
        {
            if (isEnabled)
            {
                JObject saved = new JObject();
                foreach (Player player in ReInput.players.All)
                {
                    JObject maps = new JObject();
                    foreach (ControllerMap map in player.controllers.maps.All)
                    {
                        Joystick joystick = ReInput.controllers.Joysticks.FirstOrDefault(j => j.id == map.controllerId);
                        maps[joystick?.deviceInstanceGuid + "/" + map.categoryName + "/" + map.layoutName] = new JArray(map.elementMaps.Select(e =>
                            new JObject { ["action"] = e.action, ["element"] = e.element, ["range"] = e.range.ToString() }));
                    }
                    saved[player.name] = maps;
                }
                File.WriteAllText(FilePath, saved.ToString());
            }
        }

        public override void Load()
        {
            if (isEnabled && File.Exists(FilePath))
            {
                File.ReadAllText(FilePath);
            }
        }
    }
}
