/*
 * Settings record serialised as XML by SavedData; field initialisers supply defaults.
 */
using System.Xml.Serialization;

namespace Fly
{
    public class SettingsData
    {
        public bool compatibilityMode = false;
        public bool fullscreen = true;
        public float sfxVolume = 0.5f;
        public float musicVolume = 1.0f;
    }
}
