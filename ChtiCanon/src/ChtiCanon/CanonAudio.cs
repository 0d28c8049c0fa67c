/*
 * Wraps one shared FMOD system. Initialize creates it, checks the library version and opens 32
 * channels, and must run before any Sound is made; Update lets FMOD do its pending work, including
 * channel callbacks, and Deinitialize releases it. Every FMOD result passes through ErrCheck,
 * which turns a failure into an ApplicationException. Sound loads one file as a compressed sample
 * and tracks the channel it plays on, so Stop, Paused and the end callback act on that channel.
 */
using System;
using FMOD;

namespace ChtiCanon
{
    public static class CanonAudio
    {
        static FMOD.System system;

        static void ErrCheck(RESULT result)
        {
            if (result != FMOD.RESULT.OK)
            {
                throw new ApplicationException("FMOD error! " + result + " - " + FMOD.Error.String(result));
            }
        }

        public static bool Initialize() {
            RESULT result;

            result = FMOD.Factory.System_Create(ref system);
            ErrCheck(result);

            uint version = 0;
            result = system.getVersion(ref version);
            ErrCheck(result);
            // Rejects an FMOD runtime older than the version in the headers this wrapper uses.
            if (version < FMOD.VERSION.number)
            {
                throw new ApplicationException("Error! You are using an old version of FMOD " + version.ToString("X") + ". This program requires " + FMOD.VERSION.number.ToString("X") + ".");
            }

            result = system.init(32, INITFLAG.NORMAL, IntPtr.Zero);
            ErrCheck(result);
            return true;
        }

        public static void Deinitialize()
        {
            system.release();
        }

        public static void Update()
        {
            system.update();
        }

        public class Sound
        {
            public delegate void EndMusicEventHandler(Sound m);
            public event EndMusicEventHandler EndMusic;

            FMOD.Sound sound;
            Channel musicChannel;
            /// <summary>
            /// The delegate is kept in a field so it stays alive, and is not collected, while
            /// native FMOD holds it as the channel callback.
            /// </summary>
            CHANNEL_CALLBACK channelCallback;

            public Sound(string path, bool loop)
            {
                RESULT result;

                // Looping is fixed when the sound is created, so looped music repeats until
                // stopped while other sounds play once.
                result = system.createSound(path, FMOD.MODE.SOFTWARE | FMOD.MODE.CREATECOMPRESSEDSAMPLE | (loop ? MODE.LOOP_NORMAL : MODE.LOOP_OFF), ref sound);
                CanonAudio.ErrCheck(result);

                channelCallback = new CHANNEL_CALLBACK(OnEnd);
            }

            ~Sound()
            {
                if (sound != null)
                {
                    sound.release();
                }
            }

            public void Play()
            {
                // A Sound tracks one channel: playing again stops the earlier channel first.
                if (musicChannel != null)
                {
                    Stop();
                }
				RESULT result = system.playSound(FMOD.CHANNELINDEX.FREE, sound, false, ref musicChannel);
                CanonAudio.ErrCheck(result);
                musicChannel.setCallback(channelCallback);
            }

            public void Stop()
            {
                if (musicChannel != null)
                {
					RESULT result = musicChannel.stop();
                    // Cleared before the error check, so even a failed stop forgets the channel.
                    musicChannel = null;
                    CanonAudio.ErrCheck(result);
                }
            }
            public bool Paused
            {
                get
                {
                    bool b = false;
                    if (musicChannel == null)
                    {
                        return false;
                    }
                    CanonAudio.ErrCheck(musicChannel.getPaused(ref b));
                    return b;
                }
                set
                {
                    if (musicChannel != null)
                    {
                        CanonAudio.ErrCheck(musicChannel.setPaused(value));
                    }
                }
            }

            /// <summary>
            /// Called by FMOD for channel events. On END it raises EndMusic and forgets the
            /// channel, which turns later Stop and Paused calls into no-ops. It returns OK to FMOD
            /// for every event type.
            /// </summary>
            public RESULT OnEnd(IntPtr channelraw, CHANNEL_CALLBACKTYPE type, IntPtr arg1, IntPtr arg2)
            {
                if (type == CHANNEL_CALLBACKTYPE.END)
                {
                    if (EndMusic != null)
                        EndMusic(this);
                    musicChannel = null;
                }
                return FMOD.RESULT.OK;
            }
        }
    }
}
