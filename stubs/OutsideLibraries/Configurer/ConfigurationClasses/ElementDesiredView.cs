// Stand-in for the configurator's object model (Configurer.CommonObjects.ConfigurationClasses):
// how the configurator should show an element's value.
namespace Configurer.CommonObjects.ConfigurationClasses
{
    public enum ElementDesiredView
    {
        /// <summary>The device said nothing about the view.</summary>
        NotSet,
        /// <summary>The usual view for the value's type.</summary>
        Default,
        Numeric,
        Hex,
        Binary,
        Ip,
        Time,
        Timestamp,
        /// <summary>Raw data, as stored.</summary>
        Data,
        /// <summary>The value is shown by its meaning (for example, as a list of choices).</summary>
        AvailableRepresentation,
        /// <summary>The value is shown as it is.</summary>
        Classic
    }
}
