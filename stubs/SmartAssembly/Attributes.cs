// Stand-in for RedGate SmartAssembly's SmartAssembly.Attributes (obfuscator hints).
// The attribute only tells the obfuscator to leave a type's name alone; here it does nothing.
using System;

namespace SmartAssembly.Attributes
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface | AttributeTargets.Enum, Inherited = false)]
    internal sealed class DoNotObfuscateTypeAttribute : Attribute
    {
    }
}
