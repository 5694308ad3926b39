namespace syreren.Utils.Enums.CustomFields
{
    public enum CustomFieldFor { }
    public enum CustomFieldType { Text, Number, Email, Url, Tel, Date, Time, Checkbox, Radio, Dropdown }
    public enum SubType { Number, Decimal, LongNumber, Percent, DatePicker, DateAndTime, Hour, HourMinute, HourMinuteSecond }
}
