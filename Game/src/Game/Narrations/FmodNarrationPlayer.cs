/*
 * Plays narration through one FMOD Studio event whose programmer sound is picked at runtime from a
 * string key. PlayDialogue stops any previous instance and creates a new one. It pins the key in a
 * GCHandle, stores that handle as the instance's user data, registers a static callback and starts
 * the event. FMOD calls the callback, which reads the key back from the user data. On the event's
 * requests it loads the matching sound from the audio tables or releases it, tells the narration
 * controller when the sound stops, and frees the handle once the instance is destroyed. Only the
 * latest instance is held, so pause, resume and stop act on it alone.
 */
using System;
using System.Runtime.InteropServices;
using FMODUnity;
using AOT;
using Studio = FMOD.Studio;

namespace Game.Narrations {
    public class FmodNarrationPlayer {
        readonly EventReference narrationEventName;

        Studio.EventInstance dialogueInstance;

        /// <summary>
        /// The delegate is kept in a field so it stays reachable while native code may still call
        /// it; a delegate passed straight from the method group could be collected by the garbage
        /// collector.
        /// </summary>
        readonly Studio.EVENT_CALLBACK dialogueCallback;
        public FmodNarrationPlayer(EventReference narrationEventName) {
            this.narrationEventName = narrationEventName;
            dialogueCallback = DialogueEventCallback;
        }

        public virtual void PlayDialogue(string key) {
            StopDialogue();
            dialogueInstance = RuntimeManager.CreateInstance(narrationEventName);
            // The handle keeps the key string alive and yields a stable pointer that native code
            // can carry. The only Free is in the DESTROYED case of the callback.
            var handle = GCHandle.Alloc(key);
            dialogueInstance.setUserData(GCHandle.ToIntPtr(handle));
            // ALL subscribes to every callback type; the switch handles four of them and returns
            // OK for the rest.
            dialogueInstance.setCallback(dialogueCallback, Studio.EVENT_CALLBACK_TYPE.ALL);

            dialogueInstance.start();
        }

        /// <summary>
        /// Returns false when no valid instance is held. Otherwise it asks the instance to fade
        /// out, releases it so FMOD can destroy it after stopping, and returns true.
        /// </summary>
        public bool StopDialogue() {
            if(!dialogueInstance.isValid()) {
                dialogueInstance.release();
                return false;
            }

            dialogueInstance.stop(Studio.STOP_MODE.ALLOWFADEOUT);
            dialogueInstance.release();
            return true;
        }

        public void PauseDialogue() => dialogueInstance.setPaused(true);

        public void ResumeDialoge() => dialogueInstance.setPaused(false);

        /// <summary>
        /// The attribute lets native code call this method under AOT. The method is static, so the
        /// key reaches it through the instance's user data rather than through a field.
        /// </summary>
        [MonoPInvokeCallback(typeof(Studio.EVENT_CALLBACK))]
        static FMOD.RESULT DialogueEventCallback(
            Studio.EVENT_CALLBACK_TYPE type, IntPtr instancePtr, IntPtr parameterPtr) {
            Studio.EventInstance instance = new Studio.EventInstance(instancePtr);

            // The user data is the pointer made from the GCHandle in PlayDialogue, so FromIntPtr
            // gets that handle back and Target gives the key.
            instance.getUserData(out var intPtrUserData);
            GCHandle handle = GCHandle.FromIntPtr(intPtrUserData);
            var key = handle.Target as string;
            switch(type) {
                case Studio.EVENT_CALLBACK_TYPE.CREATE_PROGRAMMER_SOUND: {
                        // The sound table's own mode for the entry is ORed into these flags below;
                        // NONBLOCKING makes createSound return before loading completes.
                        var createFlags = FMOD.MODE.LOOP_NORMAL | FMOD.MODE.CREATECOMPRESSEDSAMPLE | FMOD.MODE.NONBLOCKING;
                        var parameter =
                            (Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(
                                parameterPtr, typeof(Studio.PROGRAMMER_SOUND_PROPERTIES));
                        // If the key is not in a loaded audio table, or createSound fails, the
                        // properties struct is never written back.
                        if(RuntimeManager.StudioSystem.getSoundInfo(key, out var soundInfo) == FMOD.RESULT.OK) {
                            if(RuntimeManager.CoreSystem.createSound(soundInfo.name_or_data,
                                                                     createFlags | soundInfo.mode,
                                                                     ref soundInfo.exinfo,
                                                                     out FMOD.Sound sound) == FMOD.RESULT.OK) {
                                parameter.sound = sound.handle;
                                parameter.subsoundIndex = soundInfo.subsoundindex;
                                // FMOD only sees the new sound once the struct is copied back to
                                // parameterPtr; changing the managed copy alone has no effect.
                                Marshal.StructureToPtr(parameter, parameterPtr, false);
                            }
                        }

                        break;
                    }

                case Studio.EVENT_CALLBACK_TYPE.DESTROY_PROGRAMMER_SOUND: {
                        var parameter =
                            (Studio.PROGRAMMER_SOUND_PROPERTIES)Marshal.PtrToStructure(
                                parameterPtr, typeof(Studio.PROGRAMMER_SOUND_PROPERTIES));
                        FMOD.Sound sound = new FMOD.Sound(parameter.sound);
                        sound.release();
                        break;
                    }

                case Studio.EVENT_CALLBACK_TYPE.SOUND_STOPPED: {
                        var narrationKey = key;
                        // The returned task is not awaited, so the callback returns OK straight
                        // away.
                        Context.Ctx.Deps.NarrationController.StopPlayingAsync(narrationKey);
                        break;
                    }

                case Studio.EVENT_CALLBACK_TYPE.DESTROYED: {
                        // DESTROYED is the last case that reads the user data; after Free the
                        // stored pointer must not be turned back into a handle.
                        handle.Free();
                        break;
                    }
            }

            return FMOD.RESULT.OK;
        }
    }
}
