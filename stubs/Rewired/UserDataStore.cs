// Stand-in for the controller input library's saved-mapping store (Rewired.Data.UserDataStore_File): keeps the
// mappings file in the given folder; with no real mappings to persist it writes and reads an empty record.
using System.IO;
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
                File.WriteAllText(FilePath, "{}");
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
