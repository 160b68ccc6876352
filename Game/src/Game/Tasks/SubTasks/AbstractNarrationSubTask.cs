/*
 * Base for subtasks whose narration settings are passed to the constructor instead of being fixed
 * overrides. It keeps the narration key, the three narration flags, the LsKey string and an
 * optional repeat-timing flag, and returns them through the SubTask overrides. The nested
 * saved-state class copies these fields out of a live subtask. Its LoadBase writes them back after
 * the SubTask base state is restored. Derived save classes must use its constructor and call its
 * LoadBase, or these values are lost on load.
 */
using System;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Tasks.SubTasks
{
    public abstract class AbstractNarrationSubTask : SubTask
    {
        protected string narrationKey;
        private   bool   hasNarrationStart;
        private   bool   hasNarrationRepeat;
        private   bool   hasNarrationEnd;

        public override string NarrationKey
        {
            get => narrationKey;
        }

        public override bool HasNarrationStart
        {
            get => hasNarrationStart;
        }

        public override bool HasNarrationRepeat
        {
            get => hasNarrationRepeat;
        }

        public override bool HasNarrationEnd
        {
            get => hasNarrationEnd;
        }

        protected override float TimeBetweenStartAndRepeatNarration
        {
            // When playRepeatNarrationDirectly is true, the repeat narration follows the start
            // narration after 1.5 seconds. False and null both fall back to the normal
            // TimeBetweenRepeatNarrations gap. The constructor defaults the flag to true, so new
            // instances get the short 1.5 s gap unless a caller passes false.
            get => playRepeatNarrationDirectly == true ? 1.5f : TimeBetweenRepeatNarrations;
        }

        protected override string LsKey
        {
            get => lsKey;
        }

        private string lsKey;
        /// <summary>
        /// Nullable, although the constructor always assigns a bool; a null value can only come
        /// from a loaded saved state, and the getter above treats it like false.
        /// </summary>
        protected bool? playRepeatNarrationDirectly;

        [Serializable]
        public abstract class SavedAbstractNarrationSubTaskState : SavedSubTaskState
        {
            protected  string narrationKey;
            protected  bool   hasNarrationStart;
            protected  bool   hasNarrationRepeat;
            protected  bool   hasNarrationEnd;
            /// <summary>
            /// dnt carries this subtask's lsKey value; LoadBase copies it back into lsKey.
            /// </summary>
            protected readonly string dnt;
            protected readonly bool?   playRepeatNarrationDirectly;

            /// <summary>
            /// Leaves every field at its default value.
            /// </summary>
            protected SavedAbstractNarrationSubTaskState() { }

            protected SavedAbstractNarrationSubTaskState( AbstractNarrationSubTask item ) : base( item )
            {
                this.narrationKey = item.narrationKey;
                this.dnt = item.lsKey;
                this.hasNarrationStart = item.hasNarrationStart;
                this.hasNarrationRepeat = item.hasNarrationRepeat;
                this.hasNarrationEnd = item.hasNarrationEnd;
                this.playRepeatNarrationDirectly = item.playRepeatNarrationDirectly;
            }

            protected void LoadBase( AbstractNarrationSubTask item )
            {
                // The SubTask base state is restored first; then the narration fields and lsKey
                // are copied onto the same instance.
                base.LoadBase( item );
                item.hasNarrationStart = hasNarrationStart;
                item.hasNarrationRepeat = hasNarrationRepeat;
                item.hasNarrationEnd = hasNarrationEnd;
                item.narrationKey = narrationKey;
                item.lsKey = dnt;
                item.playRepeatNarrationDirectly = playRepeatNarrationDirectly;
            }
        }

        /// <summary>
        /// Every argument is optional; with no arguments there is no narration key, all narration
        /// flags are off and the repeat narration is played directly.
        /// </summary>
        protected AbstractNarrationSubTask( string narrationKey = null,
                                            bool hasNarrationStart = false,
                                            bool hasNarrationRepeat = false,
                                            bool hasNarrationEnd = false,
                                            string lsKey = null,
                                            bool playRepeatNarrationDirectly = true )
        {
            this.narrationKey = narrationKey;
            this.lsKey = lsKey;
            this.hasNarrationStart = hasNarrationStart;
            this.hasNarrationRepeat = hasNarrationRepeat;
            this.hasNarrationEnd = hasNarrationEnd;
            this.playRepeatNarrationDirectly = playRepeatNarrationDirectly;
        }
    }
}
