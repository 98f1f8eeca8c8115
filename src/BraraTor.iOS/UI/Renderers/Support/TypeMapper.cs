/*
 * Converts managed values for native APIs: strings and boxed int, long, short, float, double,
 * sbyte, char and bool values become NSString or NSNumber, and anything else yields null.
 * ToRadians turns an angle in degrees into radians.
 */
using Foundation;

namespace BraraTor.iOS.UI.Renderers.Support
{
    class TypeMapper
    {
        public static NSObject ToiOSType(object val)
        {
            if (val is string)
                return new NSString(val as string);
            if (val is int)
                return new NSNumber((int)val);
            if (val is long)
                return new NSNumber((long)val);
            if (val is short)
                return new NSNumber((short)val);
            if (val is float)
                return new NSNumber((float)val);
            if (val is double)
                return new NSNumber((double)val);
            if (val is sbyte)
                return new NSNumber((sbyte)val);
            // A char is stored as its numeric code, so 'A' becomes 65.
            if (val is char)
                return new NSNumber((int)(char)val);
            if (val is bool)
                return new NSNumber((bool)val);
            return null;
        }

        public static float ToRadians(double angle)
        {
            // Multiplies by π/180 in float precision, so 180 degrees gives about 3.1416.
            return (0.017453292f) * (float)angle;
        }
    }
}
