/*
 * Extends the profile collection with a three-entry master combination and default language and
 * profile numbers; CopyFrom copies these, then the base data.
 */
namespace CBProFirmwareUtils {
    public class Settings : ProfileCollection {
        public Settings() {
            MasterCombination = new int[3];
        }
        public int[] MasterCombination {
            get;
            private set;
        }
        public int DefaultLanguage {
            get;
            set;
        }
        public int DefaultProfile {
            get;
            set;
        }
        public void CopyFrom(Settings src) {
            // Copies into this object's own array, which is created once in the constructor and
            // never replaced.
            for (int i = 0; i < 3; i++) {
                MasterCombination[i] = src.MasterCombination[i];
            }
            DefaultLanguage = src.DefaultLanguage;
            DefaultProfile = src.DefaultProfile;
            base.CopyFrom(src);
        }
    }
}
