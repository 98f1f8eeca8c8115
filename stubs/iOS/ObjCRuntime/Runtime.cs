// Stand-ins for ObjCRuntime.Selector and ObjCRuntime.Class (Xamarin.iOS): names only.
namespace ObjCRuntime
{
    public partial class Selector
    {
        public Selector(string name) { Name = name; }

        public string Name { get; }
    }

    public partial class Class
    {
        public Class(string name) { Name = name; }

        public string Name { get; }
    }
}
