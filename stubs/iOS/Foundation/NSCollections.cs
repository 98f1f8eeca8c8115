// Stand-ins for Foundation's collections (Xamarin.iOS): NSDictionary, NSMutableDictionary, NSSet, NSIndexPath.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public partial class NSDictionary : NSObject
    {
        internal readonly Dictionary<NSObject, NSObject> items = new Dictionary<NSObject, NSObject>();

        public NSDictionary() { }

        public NSDictionary(object key, object value, params object[] keysAndValues)
        {
            items[FromObject(key)] = FromObject(value);
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
                items[FromObject(keysAndValues[i])] = FromObject(keysAndValues[i + 1]);
        }

        public static NSDictionary FromObjectAndKey(NSObject obj, NSObject key) => new NSDictionary(key, obj);

        public nuint Count => (nuint)items.Count;

        public NSObject ObjectForKey(NSObject key) => items.TryGetValue(key, out var v) ? v : null;

        public NSObject ValueForKey(NSString key) => ObjectForKey(key);

        public NSObject this[NSObject key] { get => ObjectForKey(key); set => Set(key, value); }

        public NSObject this[NSString key] { get => ObjectForKey(key); set => Set(key, value); }

        public NSObject this[string key] { get => ObjectForKey(new NSString(key)); set => Set(new NSString(key), value); }

        // NSDictionary is immutable on iOS; the setter works on NSMutableDictionary only.
        void Set(NSObject key, NSObject value)
        {
            if (!(this is NSMutableDictionary))
                throw new NotSupportedException("NSDictionary is immutable");
            items[key] = value;
        }
    }

    public partial class NSMutableDictionary : NSDictionary
    {
        public void Add(NSObject key, NSObject value) => items[key] = value;
    }

    public partial class NSSet : NSObject
    {
        readonly List<NSObject> items;

        public NSSet(params NSObject[] objs) { items = objs.Distinct().ToList(); }

        public nuint Count => (nuint)items.Count;

        /// <summary>
        /// Always the first distinct object in the order they were passed, or null when the set is
        /// empty; Foundation makes no promise about which object it returns.
        /// </summary>
        public NSObject AnyObject => items.FirstOrDefault();
    }

    public partial class NSIndexPath : NSObject
    {
        public static NSIndexPath FromRowSection(nint row, nint section) => new NSIndexPath { Row = row, Section = section };

        public nint Row { get; private set; }

        public nint Section { get; private set; }
    }
}
