// Stand-ins for Foundation's value types (Xamarin.iOS): NSNumber, NSDate, NSError, NSPredicate, NSRange.
using System;
using System.Globalization;

namespace Foundation
{
    public partial class NSNumber : NSObject
    {
        internal object value;

        public NSNumber(int value) { this.value = value; }
        public NSNumber(long value) { this.value = value; }
        public NSNumber(short value) { this.value = value; }
        public NSNumber(sbyte value) { this.value = value; }
        public NSNumber(float value) { this.value = value; }
        public NSNumber(double value) { this.value = value; }
        public NSNumber(bool value) { this.value = value; }

        public static NSNumber FromInt32(int value) => new NSNumber(value);

        /// <summary>
        /// Convert.ToInt32 rounds a stored double, so 3.7 gives 4 here, while NSNumber's intValue
        /// truncates to 3.
        /// </summary>
        public int Int32Value => Convert.ToInt32(value);
        public double DoubleValue => Convert.ToDouble(value);

        public override string Description => value is bool b ? (b ? "1" : "0") : Convert.ToString(value, CultureInfo.InvariantCulture);

        public override bool Equals(object obj) => obj is NSNumber n && n.DoubleValue == DoubleValue;

        public override int GetHashCode() => DoubleValue.GetHashCode();
    }

    public partial class NSDate : NSObject
    {
        readonly DateTime utc;

        NSDate(DateTime utc) { this.utc = utc; }

        public static NSDate Now => new NSDate(DateTime.UtcNow);

        public static NSDate FromTimeIntervalSinceNow(double secs) => new NSDate(DateTime.UtcNow.AddSeconds(secs));

        public static explicit operator DateTime(NSDate d) => d.utc;

        public static explicit operator NSDate(DateTime dt) => new NSDate(dt.ToUniversalTime());
    }

    public partial class NSError : NSObject
    {
        public static readonly NSString LocalizedDescriptionKey = new NSString("NSLocalizedDescription");

        public NSError(NSString domain, nint code, NSDictionary userInfo)
        {
            Domain = domain;
            Code = code;
            UserInfo = userInfo;
        }

        public string Domain { get; }
        public nint Code { get; }
        public NSDictionary UserInfo { get; }

        public string LocalizedDescription =>
            UserInfo?[LocalizedDescriptionKey]?.ToString() ?? $"The operation couldn’t be completed. ({Domain} error {Code}.)";

        public override string Description => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }

    // Keeps the format and its arguments; whoever fetches with it evaluates them.
    public partial class NSPredicate : NSObject
    {
        public string PredicateFormat { get; private set; }
        public NSObject[] Arguments { get; private set; }

        public static NSPredicate FromFormat(string predicateFormat, params NSObject[] arguments)
            => new NSPredicate { PredicateFormat = predicateFormat, Arguments = arguments };
    }

    public struct NSRange
    {
        public nint Location;
        public nint Length;

        public NSRange(nint start, nint len) { Location = start; Length = len; }

        public override string ToString() => $"[Location={Location}, Length={Length}]";
    }
}
