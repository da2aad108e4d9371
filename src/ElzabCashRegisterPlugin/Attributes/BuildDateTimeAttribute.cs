/*
 * Supplies an assembly-level attribute holding a build date string, parsed exactly as
 * day.month.year with en-US culture each time BuildDateTime is read.
 */
using System;
using System.Globalization;

namespace Brarovo.Front.Api.ElzabCashRegisterPlugin.Attributes
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    sealed class BuildDateTimeAttribute : Attribute
    {
        readonly string _date;

        public BuildDateTimeAttribute(string buildDateTime)
        {
            _date = buildDateTime;
        }


        public DateTime BuildDateTime
        {
            get
            {
                // A string not matching two-digit day and month and a four-digit year makes this
                // getter throw rather than the constructor.
                return DateTime.ParseExact(_date, "dd.MM.yyyy", new CultureInfo("en-US"));
            }
        }
    }
}
