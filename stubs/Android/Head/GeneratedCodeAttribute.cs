// Stand-in for the Xamarin.Android build, which merges the head's Resource designer parts into
// one generated class: here the parts are compiled as they are, each with its own GeneratedCode
// attribute, so the head compiles this attribute (repeatable) in place of the framework's.
namespace System.CodeDom.Compiler
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    internal sealed class GeneratedCodeAttribute : Attribute
    {
        public GeneratedCodeAttribute(string tool, string version)
        {
            Tool = tool;
            Version = version;
        }

        public string Tool { get; }
        public string Version { get; }
    }
}
