using System;

#pragma warning disable
namespace System.Runtime.CompilerServices
{
    using global::System;

    /// <summary>
    /// Internal, so this local copy is not visible to other assemblies that may declare their own.
    /// </summary>
    [global::System.AttributeUsageAttribute(
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Event |
        global::System.AttributeTargets.Field |
        global::System.AttributeTargets.GenericParameter |
        global::System.AttributeTargets.Parameter |
        global::System.AttributeTargets.Property |
        global::System.AttributeTargets.ReturnValue,
        AllowMultiple = false,
        Inherited = false
        )
    ]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    internal sealed class NullableAttribute : global::System.Attribute
    {
        /// <summary>
        /// readonly: assigned once in a constructor, though the array's elements can still be
        /// changed.
        /// </summary>
        public readonly byte[] NullableFlags;

        //
        // Summary:
        //     Initializes a new instance of the System.Runtime.CompilerServices.NullableAttribute
        //     class with a single byte.
        //
        // Parameters:
        //   a:
        //     The nullability flags, where 0 indicates null-oblivious, 1 indicates NOT nullable
        //     and 2 indicates nullable.
        public NullableAttribute(byte a)
        {
            // The single-byte form is stored as a one-element array, so readers always see
            // NullableFlags as an array.
            this.NullableFlags = new byte[] { a };
        }

        //
        // Summary:
        //     Initializes a new instance of the System.Runtime.CompilerServices.NullableAttribute
        //     class with an array of bytes.
        //
        // Parameters:
        //   a:
        //     The nullability flags, where 0 indicates null-oblivious, 1 indicates NOT nullable
        //     and 2 indicates nullable.
        public NullableAttribute(byte[] a)
        {
            // The array is kept as passed, not copied; a null argument leaves NullableFlags null.
            this.NullableFlags = a;
        }
    }

    /// <summary>
    /// Sets one default flag for a whole type or member, so individual NullableAttribute entries
    /// can be left off.
    /// </summary>
    [global::System.AttributeUsageAttribute(
        global::System.AttributeTargets.Class |
        global::System.AttributeTargets.Delegate |
        global::System.AttributeTargets.Interface |
        global::System.AttributeTargets.Method |
        global::System.AttributeTargets.Struct,
        AllowMultiple = false,
        Inherited = false
        )
    ]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    internal sealed class NullableContextAttribute : global::System.Attribute
    {
        public readonly byte Flag;

        //
        // Summary:
        //     Initializes a new instance of the System.Runtime.CompilerServices.NullableContextAttribute
        //     class.
        //
        // Parameters:
        //   a:
        //     The flag used throughout the delegate declaration, where 0 indicates null-oblivious,
        //     1 indicates NOT nullable and 2 indicates nullable.
        public NullableContextAttribute(byte a)
        {
            this.Flag = a;
        }
    }
}

#pragma warning restore 
