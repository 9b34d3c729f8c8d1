// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// the kind of value an element holds. The numbers of the first ten kinds follow the device's
// value type codes, so a device type code can be cast to its element type. Names used by
// different parts of the configurator for the same kind share one value: a fixed-point number is
// also Decimal, a date and time is also Timestamp, a date is the time stamp of a set point, a
// multilingual text is a String and Ip is IpAddress.
namespace Configurer.CommonObjects.ConfigurationClasses
{
    public enum ElementType
    {
        Float = 0,
        FixPoint = 1,
        Decimal = FixPoint,
        Unsigned = 2,
        Signed = 3,
        Enum = 4,
        DateTime = 5,
        Timestamp = DateTime,
        Date = 6,
        SetPointTimeStamp = Date,
        Time = 7,
        String = 8,
        Multilingual = String,
        Stream = 9,
        IpAddress = 10,
        Ip = IpAddress,
        Boolean = 11
    }
}
