/*
 * JSON container for a list of profiles, used for both embedded and user presets. It carries
 * schema and firmware version fields under short JSON names. Unknown JSON properties land in
 * _extraData, so they are written out again if the same object is serialized.
 */
using System;

using EVTARA.FIT.DotNetCommons.Collections;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CBProFirmwareUtils
{
    public class ProfileCollection
    {
        public static readonly Version CurrentSchemaVersion = new Version(1, 0);
        public ProfileCollection()
        {
            Profiles = new System.Collections.ObjectModel.ObservableCollection<Profile>();
        }

        [JsonProperty("schema")]
        public Version SchemaVersion { get; protected set; }

        [JsonProperty("fwver")]
        public string FirmwareVersion { get; protected set; }

        public System.Collections.ObjectModel.ObservableCollection<Profile> Profiles { get; private set; }

        [JsonExtensionData]
        protected JObject _extraData;
        
        /// <summary>
        /// Replaces the list with new Profile copies, so later edits to src's profiles don't show
        /// here. The version fields and the extra data are not copied.
        /// </summary>
        public void CopyFrom(ProfileCollection src)
        {
            Profiles.Clear();
            foreach (var srcProf in src.Profiles)
            {
                var prof = new Profile();
                prof.CopyFrom(srcProf);
                Profiles.Add(prof);
            }
        }
    }
}
