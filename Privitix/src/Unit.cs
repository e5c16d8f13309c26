namespace Privitix
{
    /// <summary>
    /// Unit names of message fields (MessageField.UnitName, column msg_field.unit_name), given by
    /// the device definitions when they create their fields. A unit name is the unit's symbol,
    /// "m/s" for example; NONE is a field without a unit.
    /// </summary>
    public static class Unit
    {
        public const string NONE = "";
        public const string BOOLEAN = "bool";
        public const string VOLT = "V";
        public const string METER = "m";
        public const string DEGREE = "°";
        public const string CELCIUS = "°C";
        public const string METER_PER_SECOND = "m/s";
        public const string LITER = "l";
        public const string PASCAL = "Pa";
    }
}
