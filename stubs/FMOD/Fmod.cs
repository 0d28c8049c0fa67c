// Stand-in for the FMOD Ex 4.24.06 C# wrapper and its native library (fmodex), which can't be had
// here. A plain stand-in for the audio device: sounds load from files that exist, channels keep
// their state, and nothing is heard.
using System.IO;

namespace FMOD
{
    public enum RESULT { OK, ERR_FILE_NOTFOUND }

    [global::System.Flags]
    public enum MODE { LOOP_OFF = 1, LOOP_NORMAL = 2, SOFTWARE = 4, CREATECOMPRESSEDSAMPLE = 8 }

    public enum INITFLAG { NORMAL }

    public enum CHANNELINDEX { FREE = -1 }

    public enum CHANNEL_CALLBACKTYPE { END }

    public delegate RESULT CHANNEL_CALLBACK(global::System.IntPtr channelraw, CHANNEL_CALLBACKTYPE type,
        global::System.IntPtr commanddata1, global::System.IntPtr commanddata2);

    public class Factory
    {
        public static RESULT System_Create(ref System system)
        {
            system = new System();
            return RESULT.OK;
        }
    }

    public class Error
    {
        public static string String(RESULT errcode)
        {
            return errcode == RESULT.OK ? "No errors." : "File not found.";
        }
    }

    public class System
    {
        public RESULT getVersion(ref uint version)
        {
            version = 0x00042406;
            return RESULT.OK;
        }

        public RESULT init(int maxchannels, INITFLAG flags, global::System.IntPtr extradriverdata)
        {
            return RESULT.OK;
        }

        /// <summary>
        /// Only checks that the file exists here; FMOD also reads and decodes the file and fails on
        /// an unreadable format.
        /// </summary>
        public RESULT createSound(string name, MODE mode, ref Sound sound)
        {
            if (!File.Exists(name))
                return RESULT.ERR_FILE_NOTFOUND;
            sound = new Sound();
            return RESULT.OK;
        }

        public RESULT playSound(CHANNELINDEX channelid, Sound sound, bool paused, ref Channel channel)
        {
            channel = new Channel();
            channel.setPaused(paused);
            return RESULT.OK;
        }

        public RESULT update()
        {
            return RESULT.OK;
        }

        public RESULT release()
        {
            return RESULT.OK;
        }
    }

    public class Sound
    {
        public RESULT release()
        {
            return RESULT.OK;
        }
    }

    public class Channel
    {
        bool paused;

        /// <summary>
        /// The callback is dropped and never called in this stub, whereas FMOD calls it with END
        /// when the channel's sound finishes.
        /// </summary>
        public RESULT setCallback(CHANNEL_CALLBACK callback)
        {
            return RESULT.OK;
        }

        public RESULT stop()
        {
            return RESULT.OK;
        }

        public RESULT getPaused(ref bool paused)
        {
            paused = this.paused;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            this.paused = paused;
            return RESULT.OK;
        }
    }
}
