namespace Microsoft.CodeAnalysis
{
    // This attribute is used to mark embedded type in a source only fashion.
    // If you need to share code between multiple projects, embedding using this attribute can reduce the number of assembly dependencies
    // If you want to embed the type, you can put `EmbeddedAttribute.cs` into your project and embed the type. 
    // Including multiple EmbeddedAttribute in one assembly will cause an error of defining an already-defined type so only one project in a solution can including EmbeddedAttribute.cs
    [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Enum | global::System.AttributeTargets.Struct | global::System.AttributeTargets.Delegate, Inherited = false)]
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
