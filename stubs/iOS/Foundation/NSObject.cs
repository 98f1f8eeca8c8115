// Stand-in for Foundation.NSObject (Xamarin.iOS): the root of the iOS object stand-ins.
using System;
using ObjCRuntime;

namespace Foundation
{
    public partial class NSObject : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }

        public void BeginInvokeOnMainThread(Action action) => MainQueue.Post(action);

        /// <summary>
        /// Runs the action at once on the calling thread, unlike Xamarin.iOS, which runs it on the
        /// main thread and waits.
        /// </summary>
        public void InvokeOnMainThread(Action action) => action();

        public virtual string Description => "<" + GetType().Name + ">";

        /// <summary>
        /// The .NET type handle, not an Objective-C class pointer as in Xamarin.iOS.
        /// </summary>
        public virtual IntPtr ClassHandle => GetType().TypeHandle.Value;

        public override string ToString() => Description;

        // An ObjC class name matches this object's type or one of its base types.
        public bool IsKindOfClass(Class cls)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
                if (t.Name == cls.Name)
                    return true;
            return false;
        }

        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return null;
                case NSObject o: return o;
                case string s: return new NSString(s);
                case DateTime d: return (NSDate)d;
                case bool b: return new NSNumber(b);
                case IConvertible c: return new NSNumber(0) { value = c };
                default: throw new ArgumentException("No NSObject for " + obj.GetType());
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; }
    }

    public partial class NSAutoreleasePool : NSObject
    {
    }

    public partial class NSCoder : NSObject
    {
    }
}
