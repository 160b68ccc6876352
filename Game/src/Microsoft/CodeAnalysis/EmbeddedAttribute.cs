namespace Microsoft.CodeAnalysis
{

    /// <summary>The attribute that is added to declarations that are only included due to the presence of referenced symbols.</summary>
    [global::System.AttributeUsageAttribute(System.AttributeTargets.All)]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverageAttribute]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
