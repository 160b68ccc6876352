/*
 * Holds the static lookup tables that turn single characters into track connection masks and cell
 * content types, and turn those back into characters. Each of the eight GridDirection values owns
 * one bit of a byte. A track character maps to the bitwise OR of the bits for the directions it
 * connects, so any track shape is just a byte. Cell contents come from two separate character
 * tables: one for plain content characters and one for signal and sensor marks. The static
 * constructor derives a reverse table from each forward table, so every table is filled before any
 * caller can read the class.
 */
using System.Collections.Generic;

namespace Game.Board.Build {
    /// <summary>
    /// All members are static and are filled during type initialization: first the field
    /// initializers, then the static constructor. A duplicate key in any collection initializer, or
    /// a failing Add in the constructor, makes the runtime throw TypeInitializationException on the
    /// first access to any member. After that the class stays unusable for the life of the process.
    /// So every edit to these tables has to keep keys unique where Add is used. The fields are
    /// readonly only as references; the dictionaries themselves can still be changed by any code
    /// that holds them.
    /// </summary>
    public static class TrackDefinition {

        /// <summary>
        /// One bit per direction, going round the compass from Sw at bit 0 through S, Se, E, Ne, N
        /// and Nw to W at bit 7. Because of this order, opposite directions sit exactly four bits
        /// apart: Sw is bit 0 and Ne is bit 4, S is bit 1 and N is bit 5, E is bit 3 and W is bit
        /// 7. Diagonals use the even bits and straight directions use the odd bits. Each value has
        /// a single bit set and no two values share a bit, so any OR of them can be split back into
        /// directions without ambiguity.
        /// </summary>
        public static readonly Dictionary<GridDirection, byte> DirectionMasks = new() {
            { GridDirection.Sw, 0b0000_0001 },
            { GridDirection.S,  0b0000_0010 },
            { GridDirection.Se, 0b0000_0100 },
            { GridDirection.E,  0b0000_1000 },
            { GridDirection.Ne, 0b0001_0000 },
            { GridDirection.N,  0b0010_0000 },
            { GridDirection.Nw, 0b0100_0000 },
            { GridDirection.W,  0b1000_0000 },
        };
        /// <summary>
        /// Maps a single-bit mask back to its GridDirection and is filled by the static
        /// constructor. Only the eight one-bit values are keys. A combined mask such as E|W
        /// (0b1000_1000) is not present, so a caller must test or split the bits one at a time
        /// before looking them up here. The Dictionary indexer throws KeyNotFoundException for a
        /// missing key, while TryGetValue returns false instead.
        /// </summary>
        public static readonly Dictionary<byte, GridDirection> DirectionMasksReversed = new();
        /// <summary>
        /// Maps each track character to the set of directions it links, stored as an OR of
        /// DirectionMasks bits. The cast to byte is required because C# widens the operands of | to
        /// int. Masks range from a single bit, as in the first eight entries, up to all eight bits:
        /// the last entry is 0b1111_1111, or 255. No entry is zero, because every value ORs at
        /// least one direction. For example, 'ξ' is E|Nw = 0b0000_1000 | 0b0100_0000 = 0b0100_1000
        /// = 72, and '┼' is N|E|S|W = 0b1010_1010 = 170. This initializer reads DirectionMasks, so
        /// it must stay below that field, since static initializers run in textual order.
        /// </summary>
        public static readonly Dictionary<char, byte> PossibleTracks = new() {
            {'Ϗ', DirectionMasks[GridDirection.E]},
            {'ϐ', DirectionMasks[GridDirection.Ne]},
            {'ϑ', DirectionMasks[GridDirection.N]},
            {'ϒ', DirectionMasks[GridDirection.Nw]},
            {'ϓ', DirectionMasks[GridDirection.W]},
            {'ϔ', DirectionMasks[GridDirection.Sw]},
            {'ϕ', DirectionMasks[GridDirection.S]},
            {'ϖ', DirectionMasks[GridDirection.Se]},

            {'-', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W])},
            {'_', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W])},
            {'ξ', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Nw])},
            {'ο', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw])},
            {'ς', (byte)(DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne])},
            {'ν', (byte)(DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Se])},

            {'|', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S])},
            {'σ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se])},
            {'π', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw])},
            {'ρ', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'τ', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Ne])},

            {'/', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw])},
            {'\\', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Se])},

            {'β', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'γ', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne])},
            {'δ', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Se])},
            {'α', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Sw])},

            {'η', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.E])},
            {'ζ', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W])},
            {'ι', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.E])},
            {'κ', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'θ', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.E])},
            {'ε', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.E])},

            {'↢', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W])},
            {'↣', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.E])},

            {'λ', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Ne])},
            {'μ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Se])},

            {'υ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'φ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Se])},
            {'χ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'ψ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Ne])},

            {'ω', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'ϊ', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se])},
            {'ϋ', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},

            {'ό', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'ύ', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Ne])},
            {'ώ', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Ne])},
            {'Γ', (byte)(DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S])},
            {'Δ', (byte)(DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se])},
            {'Ε', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw])},
            {'Ζ', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},


            {'┼', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'├', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S])},
            {'┬', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'┤', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'┴', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W])},
            {'╟', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'╤', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne])},
            {'╢', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Se])},
            {'╧', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Sw])},

            {'╞', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'╥', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'╡', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne])},
            {'╨', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Se])},

            {'╳', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},

            {'⤦', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⤣', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⤤', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Nw])},
            {'⤥', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw])},

            {'◹', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'◿', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'◺', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'◸', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.N])},

            {'◥', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'◢', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'◣', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'◤', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},

            {'⇑', (byte)(DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S])},
            {'⇗', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw])},
            {'⇒', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W])},
            {'⇘', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},

            {'⇓', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.N])},
            {'⇙', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Ne])},
            {'⇐', (byte)(DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.E])},
            {'⇖', (byte)(DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw] | DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se])},

            {'⨀', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'⨁', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw])},
            {'⨂', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨃', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'⨄', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨅', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S])},
            {'⨆', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'⨇', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw])},
            {'⨈', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'⨉', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨊', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se])},
            {'⨋', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw])},
            {'⨌', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'⨍', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨎', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se])},
            {'⨏', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'⨐', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨑', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S])},
            {'⨒', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},
            {'⨓', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se])},
            {'⨔', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw])},
            {'⨕', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S])},
            {'⨖', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw])},

            {'⨗', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨘', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨙', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨚', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨛', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},

            {'⨜', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Nw])},
            {'⨝', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨞', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨟', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Nw])},
            {'⨠', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨡', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨢', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},

            {'⨣', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨤', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨥', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨦', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Nw])},
            {'⨧', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨨', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨩', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Nw])},
            {'⨪', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨫', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨬', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨭', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨮', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨯', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Nw])},
            {'⨰', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨱', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨲', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨳', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Nw])},
            {'⨴', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨵', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨶', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨷', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Nw])},
            {'⨸', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},
            {'⨹', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Nw])},
            {'⨺', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.Nw])},

            {'⨻', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⨼', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⨽', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⨾', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⨿', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩀', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩁', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩂', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩃', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩄', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩅', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩆', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩇', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},

            {'⩈', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩉', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩊', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩋', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩌', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩍', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩎', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩏', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},

            {'⩐', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.W])},
            {'⩑', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩒', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩓', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W])},
            {'⩔', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩕', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩖', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩗', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W])},
            {'⩘', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩙', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩚', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩛', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W])},
            {'⩜', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},
            {'⩝', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W])},
            {'⩞', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W])},

            {'⩟', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩠', (byte)(DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩡', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩢', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩣', (byte)(DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩤', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩥', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩦', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩧', (byte)(DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},

            {'⩨', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩩', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩪', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩫', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩬', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩭', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩮', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩯', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩰', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩱', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩲', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩳', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩴', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩵', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩶', (byte)(DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩷', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩸', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩹', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩺', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩻', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩼', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩽', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩾', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⩿', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪀', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪁', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪂', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪃', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪄', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪅', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪆', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪇', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪈', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪉', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪊', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪋', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪌', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪍', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪎', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪏', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪐', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪑', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪒', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪓', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},
            {'⪔', (byte)(DirectionMasks[GridDirection.N] | DirectionMasks[GridDirection.Ne] | DirectionMasks[GridDirection.E] | DirectionMasks[GridDirection.Se] | DirectionMasks[GridDirection.S] | DirectionMasks[GridDirection.Sw] | DirectionMasks[GridDirection.W] | DirectionMasks[GridDirection.Nw])},

        };


        /// <summary>
        /// Turns a connection mask back into one character for it. Several characters can share a
        /// mask: '-' and '_' both give E|W = 0b0000_1000 | 0b1000_0000 = 136. Only one of them can
        /// be stored as the value for 136. Masks that no PossibleTracks entry produces, including
        /// zero, have no key here, so callers should use TryGetValue or ContainsKey when the mask
        /// is computed rather than read from the table.
        /// </summary>
        public static readonly Dictionary<byte, char> PossibleTracksReversed = new();

        /// <summary>
        /// Maps single characters to the non-track content of a cell. Each character appears once
        /// and each content type appears once, which the static constructor relies on when it
        /// reverses the table with Add. '_' is also a key in PossibleTracks, where it means the E|W
        /// track. A reader of a character can therefore find it in both tables and get both a track
        /// mask and Platform content. Adding a second character for a content type already listed
        /// here would make the reverse Add throw during type initialization.
        /// </summary>
        public static readonly Dictionary<char, GridCell.ContentType> ContentMap = new() {
            { '#', GridCell.ContentType.Wall },
            { '<', GridCell.ContentType.AutoSemaphoreWest },
            { '>', GridCell.ContentType.AutoSemaphoreEast },
            { '(', GridCell.ContentType.ShuntingSemaphoreWest },
            { ')', GridCell.ContentType.ShuntingSemaphoreEast },
            { '[', GridCell.ContentType.ManualSemaphoreWest },
            { ']', GridCell.ContentType.ManualSemaphoreEast },
            { '_', GridCell.ContentType.Platform },

            { '=', GridCell.ContentType.AutoBlock },
            { '≐', GridCell.ContentType.AutoBlockRoutingSensor },
            { '≗', GridCell.ContentType.AutoBlockArrivalSensor },
            { '≑', GridCell.ContentType.AutoBlockBothSensors },

            { '~', GridCell.ContentType.Sink },
        };

        /// <summary>
        /// A second content table for signal and sensor marks, keyed by its own set of single
        /// characters. Several semaphore types appear here and in ContentMap under different
        /// characters. The two tables are reversed into separate maps, so the shared types do not
        /// collide. The type a lookup returns depends on which table is asked. Inside this table
        /// each content type is listed once, which SignalMapReversed needs, because its Add throws
        /// on a repeated content type.
        /// </summary>
        public static readonly Dictionary<char, GridCell.ContentType> SignalContentMap = new() {
            { '̀', GridCell.ContentType.AutoSemaphoreWest },
            { '́', GridCell.ContentType.AutoSemaphoreEast },
            { '̂', GridCell.ContentType.ShuntingSemaphoreWest },
            { '̃', GridCell.ContentType.ShuntingSemaphoreEast },
            { '̄', GridCell.ContentType.ManualSemaphoreWest },
            { '̅', GridCell.ContentType.ManualSemaphoreEast },
            { '̆', GridCell.ContentType.RoutingSensor },
            { '̇', GridCell.ContentType.ArrivalSensor },
            { '̈', GridCell.ContentType.DepartureSensor },
            { '͠', GridCell.ContentType.CoachYard },
            { '͡', GridCell.ContentType.BothTrackSensors }
        };

        /// <summary>
        /// Reverse of ContentMap, filled by the static constructor. It gives exactly one character
        /// per content type listed there. It holds no key for types that appear only in
        /// SignalContentMap, such as RoutingSensor or CoachYard, so a lookup for those types has to
        /// go through SignalMapReversed instead.
        /// </summary>
        public static readonly Dictionary<GridCell.ContentType, char> ContentMapReversed = new();
        /// <summary>
        /// Reverse of SignalContentMap, filled by the static constructor. For a semaphore type that
        /// is present in both forward tables, this map and ContentMapReversed return different
        /// characters. Code that writes a type back out as a character has to choose the map that
        /// matches the table it was read from.
        /// </summary>
        public static readonly Dictionary<GridCell.ContentType, char> SignalMapReversed = new();


        /// <summary>
        /// The runtime runs this once, after all the field initializers above and before any static
        /// member is first used. That order is why the forward tables are already complete when
        /// they are reversed here. Three of the reversals use plain Add, so any repeated value in
        /// their source table throws and fails type initialization. The track reversal checks for
        /// an existing key first, so it tolerates the repeated masks that PossibleTracks contains.
        /// </summary>
        static TrackDefinition() {
            // Every mask in DirectionMasks is a distinct single bit, so these eight Add calls
            // never meet a duplicate key. For example, the pair (Se, 0b0000_0100) becomes the
            // entry 4 → Se.
            DirectionMasks.ForEach(pair => DirectionMasksReversed.Add(pair.Value, pair.Key));
            // Plain Add: this holds only while ContentMap keeps one character per content type.
            // The '_' → Platform pair becomes Platform → '_'.
            ContentMap.ForEach(pair => ContentMapReversed.Add(pair.Value, pair.Key));
            // Also plain Add, so SignalContentMap must keep one character per content type. Its
            // overlap with ContentMap does not matter here because the result goes into a separate
            // map.
            SignalContentMap.ForEach(pair => SignalMapReversed.Add(pair.Value, pair.Key));
            // A pair whose mask is already a key is skipped instead of overwriting the stored
            // character or throwing. For mask 136 (E|W), only the character from the first of '-'
            // and '_' that the enumeration yields is kept. The other one can still be read as
            // input but will never be produced from a mask.
            PossibleTracks.ForEach(pair => { if (!PossibleTracksReversed.ContainsKey(pair.Value)) { PossibleTracksReversed.Add(pair.Value, pair.Key); } }); //we take only one - first from each

        }
    }
}
