// Stand-in for FMOD Core API (FMOD): result codes, sound modes, the core system and sounds; silent. See README.
using System;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_EVENT_NOTFOUND,
        ERR_INVALID_HANDLE,
        ERR_NOTREADY,
    }

    [Flags]
    public enum MODE : uint
    {
        DEFAULT = 0x00000000,
        LOOP_NORMAL = 0x00000002,
        CREATECOMPRESSEDSAMPLE = 0x00000200,
        NONBLOCKING = 0x00010000,
    }

    public struct CREATESOUNDEXINFO
    {
    }

    public struct Sound
    {
        public IntPtr handle;

        public Sound(IntPtr ptr)
        {
            handle = ptr;
        }

        public RESULT release()
        {
            handle = IntPtr.Zero;
            return RESULT.OK;
        }
    }

    // The core system: there is no audio device, so no sound is ever created.
    public struct System
    {
        public RESULT createSound(IntPtr name_or_data, MODE mode, ref CREATESOUNDEXINFO exinfo, out Sound sound)
        {
            sound = new Sound(IntPtr.Zero);
            return RESULT.ERR_NOTREADY;
        }
    }
}
