// Stand-in for Android.Runtime.GeneratedEnumAttribute (Mono.Android): marks an int of the Java
// API bound as an enum.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}
